using System;
using System.Net;
using System.Runtime.Serialization;
using Allabex.ASP.Core.Extensions;
using Allabex.ASP.Extensions;

namespace Allabex.ASP
{
    /// <summary>
    /// Исключение, сигнализирующее о возникшей ошибки при выполнении запроса
    /// </summary>
    [Serializable]
    public class RequestException: Exception
    {
        private static readonly string defaultMessage = "Ошибка при выполнении запроса к серверу приложений.";

        /// <summary>
        /// Конструктор
        /// </summary>
        public RequestException() : this( defaultMessage )
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public RequestException( string message ) : base( message )
        {
        }

        /// <summary>
        /// Конструктор с сообщением по умолчанию
        /// </summary>
        public RequestException( Exception inner ) : this( defaultMessage, inner ) { }

        /// <summary>
        /// Конструктор
        /// </summary>
        public RequestException( string message, Exception inner)
            : base( message, inner )
        {
            // найдем WebException
            if (inner.Is<WebException>())
            {
                WebException = inner.FindException<WebException>();

                // достанем текст Response уже в этом конструкторе, чтобы не потерять его на закрытом потоке
                if (WebResponse != null)
                {
                    this.WebResponseText = WebException.GetResponseText();

                    // пробуем привести к объекту
                    var json = new Json( this.WebResponseText );
                    ServiceError srvError;
                    if (json.TryAs<ServiceError>( out srvError ))
                    {
                        this.ServerError = srvError;
                        return;
                    }

                    this.WebResponseText = string.Format("{0}: {1}", WebResponse.Server, this.WebResponseText);
                }
                else
                {
                    this.WebResponseText = string.Format("{0}: {1}", WebException.Status, WebException.Message);
                }    
            }
        }

        /// <summary>
        /// Конструктор для сериализации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected RequestException( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
        }

        /// <summary>
        /// Исключение сетевого взаимодействия
        /// </summary>
        public WebException WebException { get; set; }

        /// <summary>
        /// Ответ службы сети
        /// </summary>
        public HttpWebResponse WebResponse
        {
            get
            {
                if (WebException != null)
                    return (HttpWebResponse)WebException.Response;
                return null;
            }
        }

        /// <summary>
        /// Текст ответа от сервера
        /// </summary>
        public string WebResponseText { get; set; }

        /// <summary>
        /// Информация об ошибках службы
        /// </summary>
        public ServiceError ServerError { get; set; }

        /// <summary>
        /// Выдает строковое представление текущего исключения.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string res = "";
            if (ServerError != null)
                res += "Ошибка сервера приложений: " + ServerError.FullString.TrimEnd(new char[] { '\r', '\n' });
            else
                res += "Ошибка сервера приложений: " + WebResponseText;

            res += Environment.NewLine + Environment.NewLine + base.ToString();
            return res;
        }
    }
}
