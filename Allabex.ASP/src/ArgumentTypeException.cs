/*
 * An ArgumentException for a parameter that is null or of the wrong type. Besides the usual
 * constructors, it has one that builds its message from a Type and a parameter name; the other
 * constructors pass their arguments straight to ArgumentException. Because it derives from
 * ArgumentException, catch blocks for that base type also receive it. The protected serialization
 * constructor works together with the Serializable attribute so that instances can be serialized
 * and restored.
 */
using System;
using System.Runtime.Serialization;

namespace Allabex.ASP
{
  /// <summary>
  /// Представляет ошибку, возникающую из-за передачи запрещенного аргумента метода.
  /// </summary>
  [Serializable]
  public class ArgumentTypeException : ArgumentException
  {
    /// <summary>
    /// A composite format string whose {0} is filled with the Type. string.Format uses the type's
    /// ToString, which gives its full name, for example System.Int32 for typeof(int).
    /// </summary>
    static readonly string mes = "Параметр равен null или имеет тип отличный от \"{0}\".";

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    public ArgumentTypeException()
      : base()
    { 
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    /// <param name="message">Сообщение об ошибке.</param>
    public ArgumentTypeException(string message)
      : base(message)
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    /// <param name="message">Сообщение об ошибке.</param>
    /// <param name="paramName">Имя параметра, вызвавшего исключение.</param>
    public ArgumentTypeException(string message, string paramName)
      : base(message, paramName)
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    /// <param name="paramType">Тип отличный от параметра.</param>
    /// <param name="paramName">Имя параметра, вызвавшего исключение.</param>
    public ArgumentTypeException(Type paramType, string paramName)
      : base(string.Format(mes, paramType), paramName)
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    /// <param name="message">Сообщение об ошибке.</param>
    /// <param name="inner">Исключение, вызвавшее текущее исключение.</param>
    public ArgumentTypeException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ArgumentTypeException"/>.
    /// </summary>
    /// <param name="info">Сведения о сериализации, которые относятся к данному исключению.</param>
    /// <param name="context">Сведения о контексте источника или назначения.</param>
    protected ArgumentTypeException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
}
