/*
 * Adapts an NLog Logger to the application's ILogger and ITextLogger interfaces. Every method
 * first checks the matching IsXEnabled property, which is false while no NLog logger is set. A
 * wrapper built with the parameterless constructor therefore drops all output until NLogger is
 * assigned. Plain string messages go through WritePackageInLog, which writes them in pieces of at
 * most 500,000 characters. The overloads that take an exception or a format string call NLog
 * directly and are never split.
 */
namespace Allabex.DwhCore.Logging
{
    #region Using

    using System;

    using NLog;

    #endregion

    /// <summary>
    /// Обертка над NLog.
    /// </summary>
    public class NLogWrapper : ILogger, ITextLogger
    {
        /// <summary>
        /// The signature matches NLog's single-string write methods, so passing NLogger.Debug and
        /// its siblings selects their string overload among NLog's many.
        /// </summary>
        private delegate void LogWriteFuncDelegate(string message);

        #region Public Properties

        /// <summary>
        /// NLog-логгер.
        /// </summary>
        public Logger NLogger { get; set; }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// Создает логгер NLog
        /// </summary>
        public NLogWrapper()
        {
        }
        /// <summary>
        /// Создает логгер NLog
        /// </summary>
        public NLogWrapper(Logger nLogger)
        {
            // The logger may be null; the enabled checks then turn every call into a no-op.
            this.NLogger = nLogger;
        }
        #endregion //Constructors


        #region ILogger Members

        /// <summary>
        /// Доступность выдачи сообщений уровня Debug
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                // The result follows NLog's active configuration, so it can become true after
                // Loggers.CreateLogger adds a rule for this logger's name.
                return (NLogger != null ? NLogger.IsDebugEnabled : false);
            }
        }
        /// <summary>
        /// Доступность выдачи сообщений уровня Info
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                return (NLogger != null ? NLogger.IsInfoEnabled : false);
            }
        }
        /// <summary>
        /// Доступность выдачи сообщений уровня Warn
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                return (NLogger != null ? NLogger.IsWarnEnabled : false);
            }
        }
        /// <summary>
        /// Доступность выдачи сообщений уровня Error
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                return (NLogger != null ? NLogger.IsErrorEnabled : false);
            }
        }
        /// <summary>
        /// Доступность выдачи сообщений уровня Fatal
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                return (NLogger != null ? NLogger.IsFatalEnabled : false);
            }
        }

        #endregion


        #region ILogger Members

        /// <summary>
        /// Запись сообщения уровня Debug в лог
        /// </summary>
        public void Debug(string message)
        {
            // Checking first avoids splitting a long message that NLog would discard anyway.
            if (IsDebugEnabled)
            {
                // Each chunk becomes a separate log event, with its own separator, timestamp and
                // level from the layout that Loggers sets.
                WritePackageInLog(message, NLogger.Debug);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Info в лог
        /// </summary>
        public void Info(string message)
        {
            if (IsInfoEnabled)
            {
                // Info, Warn, Error and Fatal follow the same check-then-chunk path and differ
                // only in the NLog method passed.
                WritePackageInLog(message, NLogger.Info);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Warn в лог
        /// </summary>
        public void Warn(string message)
        {
            if (IsWarnEnabled)
            {
                WritePackageInLog(message, NLogger.Warn);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Error в лог
        /// </summary>
        public void Error(string message)
        {
            if (IsErrorEnabled)
            {
                WritePackageInLog(message, NLogger.Error);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Fatal в лог
        /// </summary>
        public void Fatal(string message)
        {
            if (IsFatalEnabled)
            {
                WritePackageInLog(message, NLogger.Fatal);
            }
        }


        #endregion


        #region ITextLogger Members

        /// <summary>
        /// Запись сообщения уровня Debug в лог
        /// </summary>
        public void Debug(string message, Exception exception)
        {
            if (IsDebugEnabled)
            {
                // The exception overloads pass the message unsplit. NLog renders the exception
                // through the exception part of the layout set in Loggers.
                NLogger.DebugException(message, exception);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Debug в лог, оформление типа sprintf
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                // NLog substitutes args into the format itself, so a very long formatted result is
                // written as one event, unlike Debug(string).
                this.NLogger.Debug(format, args);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Debug в лог, оформление типа sprintf
        /// </summary>
        /// <param name="provider">Интерфейс предоставляющий информацию об
        /// окружении для форматирования string'ов</param>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                // The provider controls culture-specific formatting of the args, such as decimal
                // separators in numbers.
                this.NLogger.Debug(provider, format, args);
            }
        }

        /// <summary>
        /// Запись сообщения уровня Info в лог
        /// </summary>
        public void Info(string message, Exception exception)
        {
            if (IsInfoEnabled)
            {
                NLogger.InfoException(message, exception);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Info в лог, оформление типа sprintf
        /// </summary>
        public void InfoFormat(string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                this.NLogger.Info(format, args);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Info в лог, оформление типа sprintf
        /// </summary>
        /// <param name="provider">Интерфейс предоставляющий информацию об
        /// окружении для форматирования string'ов</param>
        public void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsInfoEnabled)
            {
                this.NLogger.Info(provider, format, args);
            }
        }

        /// <summary>
        /// Запись сообщения уровня Warn в лог
        /// </summary>
        public void Warn(string message, Exception exception)
        {
            if (IsWarnEnabled)
            {
                this.NLogger.WarnException(message, exception);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Warn в лог, оформление типа sprintf
        /// </summary>
        public void WarnFormat(string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                this.NLogger.Warn(format, args);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Warn в лог, оформление типа sprintf
        /// </summary>
        /// <param name="provider">Интерфейс предоставляющий информацию об
        /// окружении для форматирования string'ов</param>
        public void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsWarnEnabled)
            {
                this.NLogger.Warn(provider, format, args);
            }
        }

        /// <summary>
        /// Запись сообщения уровня Error в лог
        /// </summary>
        public void Error(string message, Exception exception)
        {
            if (IsErrorEnabled)
            {
                this.NLogger.ErrorException(message, exception);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Error в лог, оформление типа sprintf
        /// </summary>
        public void ErrorFormat(string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                this.NLogger.Error(format, args);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Error в лог, оформление типа sprintf
        /// </summary>
        /// <param name="provider">Интерфейс предоставляющий информацию об
        /// окружении для форматирования string'ов</param>
        public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsErrorEnabled)
            {
                this.NLogger.Error(provider, format, args);
            }
        }

        /// <summary>
        /// Запись сообщения уровня Fatal в лог
        /// </summary>
        public void Fatal(string message, Exception exception)
        {
            if (IsFatalEnabled)
            {
                // As with the other exception overloads, the message and exception are written
                // together as one event.
                this.NLogger.FatalException(message, exception);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Fatal в лог, оформление типа sprintf
        /// </summary>
        public void FatalFormat(string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                this.NLogger.Fatal(format, args);
            }
        }
        /// <summary>
        /// Запись сообщения уровня Fatal в лог, оформление типа sprintf
        /// </summary>
        /// <param name="provider">Интерфейс предоставляющий информацию об
        /// окружении для форматирования string'ов</param>
        public void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            if (IsFatalEnabled)
            {
                // Like every format overload here, this relies on the enabled check above to skip
                // formatting when Fatal is off.
                this.NLogger.Fatal(provider, format, args);
            }
        }

        #endregion

        private void WritePackageInLog(string message, LogWriteFuncDelegate func)
        {
            // The chunk size is counted in characters, not bytes.
            int lenghtPackage = 500000;
            int i = 0;
            // The strict less-than keeps a non-empty tail for the final write. A
            // 1,200,000-character message gives chunks at 0 and 500,000 in the loop and the last
            // 200,000 characters after it. Exactly 1,000,000 gives one loop chunk plus one full
            // final chunk, never an empty trailing write.
            while (i + lenghtPackage < message.Length)
            {
                func.Invoke(message.Substring(i, lenghtPackage));
                // i advances by whole chunks, so each write starts where the previous one ended
                // and no characters are repeated or skipped.
                i += lenghtPackage;
            }

            // This write runs once after the loop. An empty message still produces one empty log
            // event, and a message of 500,000 characters or less is written whole here. A null
            // message throws at message.Length before anything is written.
            func.Invoke(message.Substring(i, message.Length - i));
        }
    }
}
