/*
 * Checks database access and the user's type, and compares the client's ClickOnce version with the
 * version stored as a PROJECT property in the database. GetUserType reports a failure as a
 * QueryResult with code -1 rather than throwing. VerifyDataBaseClickOnceVersion reads the stored
 * version through GetDataBaseClickOnceVersion. It returns an empty string when no update is
 * needed, or a message text when one is.
 */
using System;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    /// <summary>
    /// Отвечает за проверку доступа к базе данных, проверку статуса пользователя - администратор, сервис-пак
    /// </summary>
    public class RegHelper
    {
        public QueryResult GetUserType(CommandArguments arguments)
        {
            string sqlCommand = @"declare  @nUserType int exec [dbo].[admin_get_user_type] @nUserType = @nUserType output select @nUserType";

            int result;

            try
            {
                // The procedure's output parameter is selected as a scalar and cast to int. A null
                // result fails the cast, a connection problem fails the call, and both are caught
                // below.
                result = (int)QueryHelper.GetScalar(arguments.ConnectionString, arguments.CommandTimeout, sqlCommand);
            }
            catch (Exception exception)
            {
                Loggers.Main.Error("Ошибка проверки пользователя!", exception);
                // Errors are logged and returned with -1 and their message, and they are not
                // rethrown.
                return new QueryResult(-1, exception.Message);
            }
            return new QueryResult(result);
        }

        public string GetDataBaseClickOnceVersion(CommandArguments args)
        {
            // A null argument object or an empty connection string returns null without querying.
            if (args == null || String.IsNullOrEmpty(args.ConnectionString))
                return null;

            Loggers.Main.DebugFormat("Получение версии ClickOnce прописанная в БД.");
            return QueryHelper.GetUserObjectPropertyValue(args.ConnectionString, args.CommandTimeout, "PROJECT", "VERSION_CLICKONCE");
        }

        public string VerifyDataBaseClickOnceVersion(CommandArguments args)
        {
            try
            {
                Loggers.Main.Info("Проверка версии клиента и БД " + args);

                // No arguments means the client sent no version, so an update is requested.
                if (args.Arguments == null || args.Arguments.Length == 0)
                    return string.Format("Необходимо установить обновление клиента.\nПо вопросам установки обновления обращаться к администратору."
                        , "");

                // A first argument of exactly "Debug" marks a client not installed through
                // ClickOnce, and the check is skipped.
                if (args.Arguments[0].ToString().Equals("Debug"))
                {
                    Loggers.Main.Info("Нечего проверять.Клиент не был устанвлен с помощью ClickOnce.");
                    return String.Empty;
                }

                string dataBaseClickOnceVersion = this.GetDataBaseClickOnceVersion(args);
                // An empty stored version throws, and that exception ends up wrapped in the
                // KSException below.
                if (String.IsNullOrEmpty(dataBaseClickOnceVersion))
                    throw new Exception("Полученный датасет с информацией о версии ClickOnce пуст или не совместим с текущщей версией программы");

                string clientVersion = args.Arguments[0].ToString();

                Loggers.Main.Info(String.Format("Сравнение версий клиента и БД. Текущая версия клиента {0}. Требуется версия: {1}.", clientVersion, dataBaseClickOnceVersion));

                // The versions must match exactly as strings, case included. Any difference yields
                // a message with the update location, the client version and the required version.
                if (!dataBaseClickOnceVersion.Equals(clientVersion))
                {
                    return string.Format("Необходимо обновление клиента по адресу: {0}. Текущая версия клиента: {1}. Требуется версия: {2}."
                        , args.ClickOnceUpdateLocation, clientVersion, dataBaseClickOnceVersion);
                }
            }
            catch (Exception ex)
            {
                // Every failure in the check, including a null args object, surfaces as a
                // KSException with the original exception inside.
                throw new KSException("Ошибка при проверке версий клиента и базы данных.", ex);
            }
            return String.Empty;
        }
    }
}
