/*
 * Defines the application's general exception, which carries a KSExceptionType category alongside
 * the usual message and inner exception. The category is set by the message-and-type constructor
 * or by the Type setter. Wrapping another KSException copies its category, so the category
 * survives being rethrown through several layers. Constructors that take no type leave the field
 * at the enum's default value.
 */
namespace Allabex.DwhCore.Exceptions
{
    #region Using
    using System;
    using System.Runtime.Serialization;
    #endregion

    /// <summary>
    /// Исключение Allabex.
    /// </summary>
    [Serializable]
    public class KSException : System.Exception
    {
        /// <summary>
        /// Тип ошибки.
        /// </summary>
        private KSExceptionType type;

        /// <summary>
        /// Тип ошибки.
        /// </summary>
        public KSExceptionType Type
        {
            get { return this.type; }
            // The setter lets callers assign or change the category after construction, which is
            // the only way to give one to exceptions built with the constructors that take no
            // type.
            set { this.type = value; }
        }

        #region Constructors
        /// <summary>
        /// Создает новый экземпляр <see cref="KSException"/> - нет параметров.
        /// </summary>
        public KSException()
            : base()
        {
        }
        /// <summary>
        /// Создает новый экземпляр <see cref="KSException"/>, определяемый указанным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public KSException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Создает новый экземпляр <see cref="KSException"/>.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="type">Тип ошибки <see cref="KSExceptionType"/>.</param>
        public KSException(string message, KSExceptionType type)
            : base(message)
        {
            this.type = type;
        }
        /// <summary>
        /// Создает новый экземпляр класса <see cref="KSException"/> с указанным сообщением об ошибке и ссылкой на внутреннюю ошибку, которая явилась причиной.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, которое объясняет причину исключения.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее исключение; если значение параметра innerException не равно null, текущее исключение создается в блоке catch, обрабатывающем внутреннее исключение.</param>
        public KSException(string message, Exception innerException)
            : base(message, innerException)
        {
            // Only a direct inner KSException passes its type on. When the cause is another
            // exception type, or a KSException nested deeper, the field keeps the enum default.
            // Example: catching a KSException whose Type is T and throwing new KSException(msg,
            // caught) gives an exception whose Type is also T.
            KSException ksException = innerException as KSException;
            if (ksException != null)
            {
                type = ksException.Type;
            }
        }
        /// <summary>
        /// Создает новый экземпляр класса <see cref="KSException"/> с сериализированными данными.
        /// </summary>
        /// <param name="info">Объект, содержащий сериализированные данные об исключении.</param>
        /// <param name="context">Сведения о контексте источника или назначения.</param>
        public KSException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

    }
}
