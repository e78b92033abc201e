/*
 * Reports exceptions to the log and, through ShowAndLogError, to the user in a message box owned
 * by the open form named "MDIParentForm". The text shown is built from every KSException and every
 * SqlException numbered 50000 or above in the inner-exception chain, falling back to the caller's
 * message when neither is found. The last KSException found in the chain selects an error or a
 * warning box. Every path logs the caller's message together with the original exception.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.MessageBox;


namespace Allabex.DwhCore.Utils
{
    public class ErrorHelper
    {
        /// <summary>
        /// Выводит ошибку в лог.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void LogException(string title, string message, Exception ex)
        {
            Exception exception = ex;
            var exceptions = new StringBuilder();
            if (exception is KSException)
            {
                while (exception != null && exception is KSException)
                {
                    exceptions.AppendLine(exception.Message);
                    exception = exception.InnerException;
                }
            }
            else
                exceptions.AppendLine(message);

            Loggers.Main.Error(message, ex);
        }

        /// <summary>
        /// Показывает ошибку пользователю и выводит её в лог.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public static void ShowAndLogError(string title, string message, Exception ex)
        {
            Exception exception = ex;
            var exceptions = new StringBuilder();
            KSExceptionType exType = KSExceptionType.Error;
            // Walks the whole chain from outermost to innermost, so messages appear in that order
            // and a later KSException's Type overrides an earlier one.
            while (exception != null)
            {
                if (exception is KSException)
                {
                    exceptions.AppendLine(exception.Message);
                    exType = ((KSException)exception).Type;
                }

                var sqlException = exception as SqlException;
                // SQL Server numbers user-defined errors from 50000 up, so only errors raised by
                // database code add their text; system SQL errors leave the fallback message in
                // place.
                if (sqlException != null && sqlException.Number >= 50000)
                {
                    exceptions.AppendLine(sqlException.Message);
                }

                exception = exception.InnerException;
            }
            if (exceptions.Length == 0)
                exceptions.AppendLine(message);
            switch (exType)
            {
                case KSExceptionType.Error:
                    // Application.OpenForms looked up by name returns null when no form with that
                    // name is open.
                    KSMessageBox.Show(exceptions.ToString(), ex, Application.OpenForms["MDIParentForm"]);
                    break;
                case KSExceptionType.Warning:
                    KSMessageBox.Show(Application.OpenForms["MDIParentForm"], exceptions.ToString(), MessageBoxIcon.Warning);
                    break;
            }

            Loggers.Main.Error(message, ex);
        }

        public static void ShowAndLogError(String message, Exception ex)
        {
            ShowAndLogError("Ошибка", message, ex);
        }

        public static void LogError(String message, Exception ex)
        {
            // With no exception, only the message is logged.
            if (ex == null) Loggers.Main.Error(message);
            else Loggers.Main.Error(message, ex);
        }

        public static void LogError(String message)
        {
            ErrorHelper.LogError(message, null);
        }
    }
}
