using Allabex.ASP.Connection;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allabex.ASP.Exceptions
{
    /// <summary>
    /// Объединенное исключение, комбинирующее в себе целый список исключений
    /// </summary>
    [Serializable]
    public class AgregateException: Exception, ISerializable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public AgregateException() : this( "" )
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AgregateException( string message ) : this( message, null )
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public AgregateException( string message, Exception inner ) : base( message, inner )
        {
            this.Exceptions = new List<Exception>();
        }

        /// <summary>
        /// Конструктор для сериализации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected AgregateException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            this.Exceptions = info.GetValue( "Exceptions", typeof(List<Exception>) ) as List<Exception>;
        }

        /// <summary>
        /// Вложенные исключения
        /// </summary>
        public List<Exception> Exceptions { get; private set; }

        void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
        {
            if (info == null) throw new ArgumentNullException( "info" );
            base.GetObjectData( info, context );
            info.AddValue( "Exceptions", this.Exceptions );
        }
    }
}
