using System;
using System.Runtime.Serialization;

namespace Allabex.ASP.Connection
{
    /// <summary>
    /// Ошибка при выполнении неавторизованного запроса
    /// </summary>
    [Serializable]
    public class NonAuthorizeException : Exception
    {
        private static readonly string message = "Не авторизованное подключение.";

        /// <summary>
        /// Конструктор
        /// </summary>
        public NonAuthorizeException() : this( message )
        {
        }

        /// <summary>
        /// Конструктор с сообщением
        /// </summary>
        /// <param name="message"></param>
        public NonAuthorizeException( string message )
            : this( message, null )
        {
        }

        /// <summary>
        /// Конструктор с сообщением и исключением
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public NonAuthorizeException( string message, Exception inner )
            : base( message, inner )
        {
        }
        /// <summary>
        /// из serializer'а
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected NonAuthorizeException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }
}
