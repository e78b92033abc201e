using System;
using System.Linq;
using System.Collections.Specialized;
using System.Web;


namespace Allabex.ASP.Server
{
    /// <summary>
    /// Контекст запроса API
    /// </summary>
    public partial class RequestContext
    {
        private ExecutionContext context;

        /// <summary> Форат данных запроса </summary>
        private DataFormat fDataFormat;

        /// <summary>Контейнер параметров запроса</summary>
        private NameValueCollection fQueryParams;

        /// <summary>
        /// Параметры запроса, значения которых равны null <br />
        /// Не возвращает пустое значение
        /// </summary>
        private string[] fNullQueryParams;

        /// <summary>Смещение выборки</summary>
        private RequestRange fRange;

        /// <summary>Создание</summary>
        /// <param name="context"></param>
        public RequestContext(ExecutionContext context)
        {
            this.context = context;
        }

        /// <summary> Запрос текущего контекста приложения </summary>
        public static RequestContext Current
        {
            get
            {
                return ExecutionContext.Current.RequestContext;
            }
        }

        /// <summary> Получение контекста запроса от сервера </summary>
        public HttpRequest HttpRequest
        {
            get
            {
                return context.HttpRequest;
            }
        }

        /// <summary> Формат данных запроса </summary>
        public DataFormat DataFormat
        {
            get
            {
                // Reading before the data format has been extracted fails the step check. The
                // setter has no such check.
                context.CheckStep(ProcessRequestStep.ExtractDataFormat, "RequestContext.DataFormat");
                return fDataFormat;
            }
            set
            {
                fDataFormat = value;
            }
        }

        /// <summary>Параметры, переданные в строке запроса</summary>
        public NameValueCollection QueryParams
        {
            get
            {
                // Available only once query parameters have been extracted.
                context.CheckStep(ProcessRequestStep.ExtractQueryParams, "RequestContext.QueryParams");
                return fQueryParams;
            }
            set
            {
                fQueryParams = value;
            }
        }

        /// <summary>Параметры, значения которых равны null</summary>
        public string[] NullQueryParams
        {
            get
            {
                if (fNullQueryParams == null)
                {
                    // Query-string items without a name are stored under the null key. The result
                    // is cached, and unlike the other properties it does not check the processing
                    // step.
                    fNullQueryParams = ParseNullQueryString(HttpRequest.QueryString[null]);
                }
                return fNullQueryParams;
            }
        }

        /// <summary> Смещение выборки </summary>
        public RequestRange Range
        {
            get
            {
                // Available only from the step that defines the execute method parameters.
                context.CheckStep(ProcessRequestStep.DefineExecuteMethodParams, "RequestContext.Range");
                return fRange;
            }
            set
            {
                fRange = value;
            }
        }

        public override string ToString()
        {
            return context.ToString();
        }

        /// <summary>
        /// Example: "a,b(x,y),c" gives "a", "b(x,y)" and "c", so the commas inside the parentheses
        /// do not split the group. Without a group, the value is split on every comma.
        /// </summary>
        private static string[] ParseNullQueryString(string str)
        {
            string[] nullParams = new string[0];

            if (!string.IsNullOrEmpty(str))
            {
                int lparen = str.IndexOf('(');
                int rparen = str.LastIndexOf(')');
                // A '(' at position 0 is not treated as a group, and such a value goes to the
                // plain split.
                if (lparen > 0 && rparen > 0) // Проверяем, есть ли переменная в битовом маске, представленная в строку запроса
                {
                    string mask = str.Substring(lparen + 1, rparen - (lparen + 1));
                    //  Создаем исходный шаблон для раскрытия битовой маски на параметры запроса
                    str = str.Substring(0, lparen + 1) + str.Substring(rparen);
                    nullParams = str.Split(',');

                    // The emptied group keeps "()", so this finds it again. In the example it is
                    // "b()", and inserting the mask gives "b(x,y)".
                    string masterParam = nullParams.First(s => s.Contains('(') && s.Contains(')'));
                    lparen = masterParam.IndexOf('(');
                    rparen = str.LastIndexOf(')');
                    masterParam = masterParam.Insert(lparen + 1, mask);

                    //  Раскрываем битовую маску в запросе
                    for (int i = 0; i < nullParams.Length; i++)
                    {
                        string param = nullParams[i].TrimEnd('(', ')');
                        // Only the emptied group, its name followed by "()", is replaced by the
                        // rebuilt group.
                        if (nullParams[i] == param + "()")
                        {
                            nullParams[i] = masterParam;
                        }
                    }
                }
                else
                {
                    nullParams = str.Split(',');
                }
            }
            return nullParams;
        }
    }
}
