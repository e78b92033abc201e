using System;

namespace Allabex.DwhCore.Logging
{
  /// <summary>
  /// Интерфейс для записи сообщений в лог.
  /// </summary>
  public interface ILogger : ITextLogger
  {
    #region Debug

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Debug">отладка</see>.
    /// </summary>
    /// <param name="message">Текст о событии записываемый в лог</param>
    /// <param name="exception">Сопутствующее исключение</param>
    /// <exception cref="System.Exception">Описание причин возникновения исключения</exception>
    void Debug(string message, Exception exception);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Debug">отладка</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void DebugFormat(string format, params object[] args);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Debug">отладка</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <param name="provider">Интерфейс поставщика сведений об объекте форматирования</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void DebugFormat(IFormatProvider provider, string format, params object[] args);

    #endregion


    #region Info

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Info">Информация</see>.
    /// </summary>
    /// <param name="message">Текст о событии записываемый в лог</param>
    /// <param name="exception">Сопутствующее исключение</param>
    /// <exception cref="System.Exception">Описание причин возникновения исключения</exception>
    void Info(string message, Exception exception);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Info">Информация</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void InfoFormat(string format, params object[] args);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Info">Информация</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <param name="provider">Интерфейс поставщика сведений об объекте форматирования</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void InfoFormat(IFormatProvider provider, string format, params object[] args);

    #endregion

    
    #region Warn

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Warn">предупреждение</see>.
    /// </summary>
    /// <param name="message">Текст о событии записываемый в лог</param>
    /// <param name="exception">Сопутствующее исключение</param>
    /// <exception cref="System.Exception">Описание причин возникновения исключения</exception>
    void Warn(string message, Exception exception);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Warn">предупреждение</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void WarnFormat(string format, params object[] args);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Warn">предупреждение</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <param name="provider">Интерфейс поставщика сведений об объекте форматирования</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void WarnFormat(IFormatProvider provider, string format, params object[] args);

    #endregion


    #region Error

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Error">Ошибка</see>.
    /// </summary>
    /// <param name="message">Текст о событии записываемый в лог</param>
    /// <param name="exception">Сопутствующее исключение</param>
    /// <exception cref="System.Exception">Описание причин возникновения исключения</exception>
    void Error(string message, Exception exception);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Error">Ошибка</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void ErrorFormat(string format, params object[] args);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Error">Ошибка</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <param name="provider">Интерфейс поставщика сведений об объекте форматирования</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void ErrorFormat(IFormatProvider provider, string format, params object[] args);

    #endregion


    #region Fatal

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Fatal">опасность</see>.
    /// </summary>
    /// <param name="message">Текст о событии записываемый в лог</param>
    /// <param name="exception">Сопутствующее исключение</param>
    /// <exception cref="System.Exception">Описание причин возникновения исключения</exception>
    void Fatal(string message, Exception exception);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Fatal">опасность</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void FatalFormat(string format, params object[] args);

    /// <summary>
    /// Создает лог сообщение с серьезностью <see cref="LogLevel.Fatal">опасность</see>.
    /// </summary>
    /// <param name="format">Формат строки</param>
    /// <param name="args">Список аргументов, содержащий набор параметров объекта для форматирования 
    /// вывода.</param>
    /// <param name="provider">Интерфейс поставщика сведений об объекте форматирования</param>
    /// <exception cref="System.ArgumentNullException">format или args равен null.</exception>
    /// <exception cref="System.FormatException">Длина строки формата сообщения о событии записываемого в лог 
    /// равна нулю или строка формата равна значению null.</exception>
    void FatalFormat(IFormatProvider provider, string format, params object[] args);

    #endregion
  }

}
