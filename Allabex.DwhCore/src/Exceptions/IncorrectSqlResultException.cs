namespace Allabex.DwhCore.Exceptions
{
    #region Using
    using System;
    using System.Runtime.Serialization;
    #endregion

    /// <summary>
    /// Class IncorrectSqlResultException.
    /// </summary>
    [Serializable]
    public class IncorrectSqlResultException : ApplicationException
    {
        #region Constructors
        /// <summary>
        /// Создает новый экземпляр <see cref="IncorrectSqlResultException"/> - нет параметров.
        /// </summary>
        public IncorrectSqlResultException() : base() { }
        /// <summary>
        /// Создает новый экземпляр <see cref="IncorrectSqlResultException"/>, определяемый указанным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public IncorrectSqlResultException(string message) : base(message) { }
        /// <summary>
        /// Создает новый экземпляр класса <see cref="IncorrectSqlResultException"/> с указанным сообщением об ошибке и ссылкой на внутреннюю ошибку, которая явилась причиной.
        /// </summary>
        /// <param name="message">Сообщение об ошибке, которое объясняет причину исключения.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее исключение; если значение параметра innerException не равно null, текущее исключение создается в блоке catch, обрабатывающем внутреннее исключение.</param>
        public IncorrectSqlResultException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Создает новый экземпляр класса <see cref="IncorrectSqlResultException"/> с сериализированными данными.
        /// </summary>
        /// <param name="info">Объект, содержащий сериализированные данные об исключении.</param>
        /// <param name="context">Сведения о контексте источника или назначения.</param>
        public IncorrectSqlResultException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion
    }
}
