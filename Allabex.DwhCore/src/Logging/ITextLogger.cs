namespace Allabex.DwhCore.Logging
{
  /// <summary>
  /// Интерфейс для записи текстовых данных в лог
  /// </summary>
  public interface ITextLogger
  {
    #region Свойства


    /// <summary>
    /// Возвращает значение, показывающее, нужно ли писать события с серьезностью <see cref="DebugEntry">Debug</see>.
    /// </summary>
    bool IsDebugEnabled { get; }

    /// <summary>
    /// Возвращает значение, показывающее, нужно ли писать события с серьезностью <see cref="InfoEntry">Info</see>.
    /// </summary>
    bool IsInfoEnabled  { get; }

    /// <summary>
    /// Возвращает значение, показывающее, нужно ли писать события с серьезностью <see cref="WarnEntry">Warn</see>.
    /// </summary>
    bool IsWarnEnabled  { get; }

    /// <summary>
    /// Возвращает значение, показывающее, нужно ли писать события с серьезностью <see cref="ErrorEntry">Error</see>.
    /// </summary>
    bool IsErrorEnabled { get; }

    /// <summary>
    /// Возвращает значение, показывающее, нужно ли писать события с серьезностью <see cref="FatalEntry">Fatal</see>.
    /// </summary>
    bool IsFatalEnabled { get; }


    #endregion


    #region Debug
    
    /// <summary>
    /// Записать лог сообщение с серьезностью <see cref="DebugEntry">Debug</see>.
    /// </summary>
    /// <param name="message">Сообщение для записи</param>
    void Debug(string message);

    #endregion


    #region Info
    
    /// <summary>
    /// Записать лог сообщение с серьезностью <see cref="InfoEntry">Info</see>.
    /// </summary>
    /// <param name="message">Сообщение для записи</param>
    void Info(string message);

    #endregion

    
    #region Warn

    /// <summary>
    /// Записать лог сообщение с серьезностью <see cref="WarnEntry">Warn</see>.
    /// </summary>
    /// <param name="message">Сообщение для записи</param>
    void Warn(string message);

    #endregion


    #region Error

    /// <summary>
    /// Записать лог сообщение с серьезностью <see cref="ErrorEntry">Error</see>.
    /// </summary>
    /// <param name="message">Сообщение для записи</param>
    void Error(string message);

    #endregion


    #region Fatal

    /// <summary>
    /// Записать лог сообщение с серьезностью <see cref="FatalEntry">Fatal</see>.
    /// </summary>
    /// <param name="message">Сообщение для записи</param>
    void Fatal(string message);

    #endregion
  }

}
