using System.Reflection;
using System.Collections.Specialized;

using System.Web;
using System.Web.Caching;
using System.Web.SessionState;

namespace Allabex.ASP.Server
{
    /// <summary>
    /// Per-call context for one client request, registered in HttpContext.Items so Current can find
    /// it. Stage-bound properties throw if read before CurrentStep reaches the stage that fills
    /// them.
    /// </summary>
    public class ExecutionContext
    {
        /// <summary>
        /// Key under which the instance is stored in HttpContext.Items; the full type name keeps it
        /// apart from other entries.
        /// </summary>
        public static readonly string contextKey = typeof(ExecutionContext).FullName;

        #region Constructor

        /// <summary>
        /// Создаёт экземпляр объекта
        /// </summary>
        /// <param name="httpContext">Пара объектов общего назначения HttpRequest, HttpResponse для общих данных
        /// конкретного запроса клиента HTTP.</param>
        public ExecutionContext(HttpContext httpContext)
        {
            // Registration comes before RequestContext and ResponseContext are built, so code they
            // run can already reach the context through Current.
            lock (httpContext.Items.SyncRoot)
            {
                httpContext.Items[contextKey] = this;
            }

            HttpContext = httpContext;

            // Both child contexts get this instance, so they must be built after HttpContext is
            // set.
            RequestContext = new RequestContext(this);
            ResponseContext = new ResponseContext(this);
        }

        #endregion

        #region Public

        /// <summary>
        /// Ссылка на текущий экземпляр ExecutionContext
        /// </summary>
        public static ExecutionContext Current
        {
            // Throws when there is no HttpContext, for example on a thread outside a request.
            // Returns null if no ExecutionContext was built for the request.
            get
            {
                if (HttpContext.Current != null)
                {
                    lock (HttpContext.Current.Items.SyncRoot)
                    {
                        return (ExecutionContext)HttpContext.Current.Items[contextKey];
                    }
                }
                else
                {
                    throw new System.Exception("HttpContext отсутствует.");
                }
            }
        }

        /// <summary>
        /// Пара объектов общего назначения HttpRequest, HttpResponse для
        /// общих данных конкретного запроса клиента HTTP.
        /// </summary>
        public HttpContext HttpContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Контейнер состояния пользователя.
        /// </summary>
        public HttpSessionState HttpSession
        {
            get { return HttpContext.Session; }
        }

        /// <summary>
        /// Класс, предоставляющий доступ к значениям, отправленным
        /// HTTP-запросом клиента.
        /// </summary>
        public HttpRequest HttpRequest
        {
            get { return HttpContext.Request; }
        }

        /// <summary>
        /// Класс, отвечающий за вывод объектов HTTP-ответов на сервер.
        /// </summary>
        public HttpResponse HttpResponse
        {
            get { return HttpContext.Response; }
        }

        /// <summary>
        /// Предоставляет доступ к состоянию приложения.
        /// </summary>
        public HttpApplicationState HttpApplication
        {
            get { return HttpContext.Application; }
        }

        /// <summary>
        /// Предоставляет вспомогательные методы для обработки запросов.
        /// </summary>
        public Cache Cache
        {
            get { return HttpContext.Cache; }
        }

        /// <summary>
        /// Предоставляет доступ к методам обработки запросов, связанным с сервером.
        /// </summary>
        public HttpServerUtility Server
        {
            get { return HttpContext.Server; }
        }

        public HttpFileCollection HttpFiles
        {
            get { return HttpRequest.Files; }
        }

        public NameValueCollection HttpForm
        {
            get { return HttpRequest.Form; }
        }

        /// <summary>
        /// Контекст запроса клиента.
        /// </summary>
        public RequestContext RequestContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Контекст ответа сервера клиенту.
        /// </summary>
        public ResponseContext ResponseContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Серверная сессия
        /// </summary>
        public ServerSession Session
        { 
            get
            {
                // The session is readable only from AllocRegisteredSession onward; before that the
                // getter throws even if a value was already assigned.
                CheckStep(ProcessRequestStep.AllocRegisteredSession, "Session");
                return fSession;
            }
            set
            {
                fSession = value;
            } 
        }
        private ServerSession fSession;

        /// <summary>
        /// Текущий этап обработки запроса.
        /// </summary>
        public ProcessRequestStep CurrentStep
        {
            get;
            set;
        }

        /// <summary>
        /// Флаг режима отладки на стороне клиента. 
        /// </summary>
        public bool Debug
        {
            get
            {
                // Debug and Test share the ExtractTestDebug stage, the first stage after
                // BeginProcessRequest.
                CheckStep(ProcessRequestStep.ExtractTestDebug, "Debug");
                return fDebug;
            }
            set
            {
                fDebug = value;
            }
        }
        private bool fDebug = false;

        /// <summary>
        /// Флаг режима тестирования выполняемого метода. Для возврата
        /// результата в сыром виде, в обход generic-преобразования.
        /// </summary>
        public bool Test
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractTestDebug, "Test");
                return fTest;
            }
            set
            {
                fTest = value;
            }
        }
        private bool fTest = false;

        /// <summary>
        /// Тип клиента.
        /// </summary>
        public ClientPlatformType ClientType
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractClientType, "ClientType");
                return fClientType;
            }
            set
            {
                fClientType = value;
            }
        }
        /// <summary>
        /// Stays Unknown until ExtractClientType assigns it.
        /// </summary>
        private ClientPlatformType fClientType = ClientPlatformType.Unknown;

        /// <summary>
        /// Тип Http-запроса клиента.
        /// </summary>
        public string HttpMethod
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractHttpMethod, "HttpMethod");
                return fHttpMethod;
            }
            set
            {
                fHttpMethod = value;
            }
        }
        private string fHttpMethod = null;

        /// <summary>
        /// Имя приложения клиента
        /// </summary>
        public string AppName
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractAppInfo, "AppName");
                return fAppName;
            }
            set
            {
                fAppName = value;
            }
        }
        private string fAppName = null;

        /// <summary>
        /// Версия приложения клиента        
        /// </summary>
        public string AppVersion
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractAppInfo, "AppVersion");
                return fAppVersion;
            }
            set
            {
                fAppVersion = value;
            }
        }
        private string fAppVersion = null;

        /// <summary>
        /// Флаг сжатия данных.
        /// </summary>
        public bool MethodParamsZip
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractZip, "MethodParamsZip");
                return fMethodParamsZip;
            }
            set
            {
                fMethodParamsZip = value;
            }
        }
        private bool fMethodParamsZip = false;

        /// <summary>
        /// Метод исполнения, указанный клиентом в описании запроса.
        /// </summary>
        public ExecutionMethod ExecutionMethod
        {
            get
            {
                CheckStep(ProcessRequestStep.ExtractExecutionMethod, "ExecutionMethod");
                return fExecutionMethod;
            }
            set
            {
                fExecutionMethod = value;
            }
        }
        private ExecutionMethod fExecutionMethod;

        /// <summary>
        /// Тип объекта, метод которого должен быть вызван.
        /// </summary>
        public System.Type MethodType
        {
            get
            {
                CheckStep(ProcessRequestStep.ConstructExecuteType, "MethodType");
                return fMethodType;
            }
            set
            {
                fMethodType = value;
            }
        }
        private System.Type fMethodType = null;

        /// <summary>
        /// Экземпляр объекта, методом которого выполняется запрос.
        /// </summary>
        public object MethodTypeInstance
        {
            get
            {
                CheckStep(ProcessRequestStep.ConstructExecuteType, "MethodTypeInstance");
                return fMethodTypeInstance;
            }
            set
            {
                fMethodTypeInstance = value;
            }
        }
        private object fMethodTypeInstance = null;

        /// <summary>
        /// Vector of all input's parameters.
        /// </summary>
        public object[] MethodParams
        {
            get
            {
                CheckStep(ProcessRequestStep.DefineExecuteMethodParams, "MethodParams");
                return fMethodParams;
            }
            set
            {
                fMethodParams = value;
            }
        }
        private object[] fMethodParams = null;

        /// <summary>
        /// Vector of all input's parameters' types.
        /// </summary>
        public System.Type[] MethodParamsTypes
        {
            get
            {
                CheckStep(ProcessRequestStep.DefineExecuteMethodParams, "MethodParamsTypes");
                return fMethodParamsTypes;
            }
            set
            {
                fMethodParamsTypes = value;
            }
        }
        private System.Type[] fMethodParamsTypes = null;

        /// <summary>
        /// Метод исполнения.
        /// </summary>
        public System.Reflection.MethodInfo MethodInfo
        {
            get
            {
                CheckStep(ProcessRequestStep.FindExecuteMethod, "MethodInfo");
                return fMethodInfo;
            }
            set
            {
                fMethodInfo = value;
            }
        }
        private System.Reflection.MethodInfo fMethodInfo = null;

        /// <summary>
        /// Наличие прав на выполнение операции текущей сессией пользователя.
        /// </summary>
        public bool HasMethodExecuteRights
        {
            get
            {
                // Past the stage check, an unset value still throws rather than defaulting to
                // false, so a missing security check cannot read as denied or granted.
                CheckStep(ProcessRequestStep.CheckExecuteMethodSecurity, "HasMethodExecuteRights");

                if (fMethodHasExecuteRights.HasValue)
                {
                    return (bool)fMethodHasExecuteRights;
                }
                else
                {
                    throw new System.Exception("Значение свойства не определено.");
                }
            }
            set
            {
                fMethodHasExecuteRights = value;
            }
        }
        /// <summary>
        /// Nullable so that "not yet decided" differs from false.
        /// </summary>
        private bool? fMethodHasExecuteRights;

        /// <summary>
        /// Результат выполнения.
        /// </summary>
        public object MethodResult
        { 
            get
            {
                CheckStep(ProcessRequestStep.Execute, "MethodResult");
                return fMethodResult;
            }
            set
            {
                fMethodResult = value;
            }
        }
        private object fMethodResult;

        /// <summary>
        /// Объект исключения, который сгенерирован по ходу выполнения запроса
        /// клиента.
        /// </summary>
        public System.Exception Error
        {
            get
            {
                return HttpContext.Error;
            }
        }

        /// <summary>
        /// Коллекция исключений, которые сгенерированы по ходу выполнения
        /// запроса клиента.
        /// </summary>
        public System.Exception[] AllErrors
        {
            get
            {
                return HttpContext.AllErrors;
            }
        }

        /// <summary>
        /// Регистрация исключения.
        /// </summary>
        public void RegisterError(System.Exception error)
        {
            HttpContext.AddError(error);

            // Errors raised before a session is allocated are recorded only on the HttpContext.
            if (fSession != null)
            {
                fSession.RegisterError(error);
            }
        }

        /// <summary>
        /// Очистка коллекции исключений.
        /// </summary>
        public void ClearError()
        {
            // Clears only the HttpContext errors; errors already copied into the session stay
            // there.
            HttpContext.ClearError();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Reads MethodInfo through its stage check, so calling this before FindExecuteMethod
        /// throws.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "SessionID: {0}, Method: \"{1}\"",
                fSession == null ? "-" : fSession.ID,
                MethodInfo.Name
                );
        }
        #endregion

        #region Internal

        /// <summary>
        /// Вспомогательный метод для проверки доступности
        /// запрошенной переменной на заданном этапе.
        /// </summary>
        internal void CheckStep(ProcessRequestStep step, string prop)
        {
            // Relies on the enum order of ProcessRequestStep: a property is available once
            // CurrentStep is at or past its step.
            if (step > CurrentStep)
            {
                throw new System.Exception(string.Format(
                    "На этапе {0} свойство Context.\"{1}\" не доступно.",
                    step, prop
                    ));
            }
        }
        #endregion
    }
}
