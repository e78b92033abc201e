using System;
using System.Runtime.Serialization;

namespace Allabex.ASP
{
    /// <summary>
    /// Error while making request to server
    /// </summary>
    [Serializable]
    public class ConnectionException : Exception
    {
        /// <summary>
        /// Default
        /// </summary>
        public ConnectionException()
        {
        }

        /// <summary>
        /// With message
        /// </summary>
        /// <param name="message"></param>
        public ConnectionException( string message )
            : base( message )
        {
        }

        /// <summary>
        /// With message and exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public ConnectionException( string message, Exception innerException )
            : base( message, innerException )
        {
        }

        /// <summary>
        /// From serializer
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ConnectionException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }
}
