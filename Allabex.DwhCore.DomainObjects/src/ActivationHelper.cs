/*
 * Runs the SQL calls behind activation against the server named in arguments.ConnectionString.
 * These calls check that an extended procedure is registered, read its build number, the complex
 * version, the server signature, organisation info, the complex list and licence info, and submit
 * a new key. Each method makes its own independent call, so there is no shared state and the code
 * enforces no call order. Methods that return QueryResult turn exceptions and empty results into
 * code -1 with a message. Methods that return DataObject log the exception, rethrow it, and
 * otherwise wrap the DataSet they get back.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Allabex.DwhCore.Data;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public class ActivationHelper
    {
        /// <summary>
        /// The query itself decides the outcome. It looks in master..syscomments for the
        /// xp_getbuildnumber01 entry whose trimmed, lower-cased text equals xpks01.dll, then
        /// selects one row with RET_CODE 0 or -1 and a TITLE. Those two values are passed back as
        /// the result.
        /// </summary>
        public QueryResult TestXpks(CommandArguments arguments)
        {
            const string QUERY = "if exists (select * from master..syscomments where id = object_id('master..xp_getbuildnumber01') and lower(rtrim(ltrim([text]))) = 'xpks01.dll')\r\n"
                + "select [RET_CODE] = 0, [ID] = 0, [TITLE] = 'Успешно'\r\nelse  \r\n"
                + "select [RET_CODE] = -1, [ID] = 0, [TITLE] = 'Не зарегистрированы компоненты серверного модуля программы xpks01.dll.'";

            DataTable dtResult;
            try
            {
                dtResult = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                return new QueryResult(-1, ex.Message);
            }

            // A null or empty table is reported as -1 with a fixed message, so the caller gets a
            // QueryResult instead of an exception.
            if (dtResult == null || dtResult.Rows.Count <= 0)
            {
                return new QueryResult(-1, "Проверка регистрации xpks01");
            }

            int retCode;
            // A RET_CODE that fails to parse leaves retCode at 0, the same value the query uses
            // for success.
            int.TryParse(dtResult.Rows[0]["RET_CODE"].ToString(), out retCode);
            string title = dtResult.Rows[0]["TITLE"].ToString();

            Loggers.Main.InfoFormat("{0}: {1}", retCode, title);

            return new QueryResult(retCode, title);
        }

        /// <summary>
        /// Reads the build number reported by xp_getbuildnumber01. Success is code 0, with the
        /// first row's buildnumber column as the message text.
        /// </summary>
        public QueryResult GetXpksVersion(CommandArguments arguments)
        {
            const string QUERY = "exec master..xp_getbuildnumber01";

            DataTable dtResult;
            try
            {
                dtResult = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                return new QueryResult(-1, ex.Message);
            }

            if (dtResult == null || dtResult.Rows.Count <= 0)
            {
                return new QueryResult(-1, "Получение версии xpks01.dll");
            }

            return new QueryResult(0, dtResult.Rows[0]["buildnumber"].ToString());
        }

        /// <summary>
        /// Returns every result set of dbo.verks() wrapped in a DataObject. Any failure is logged
        /// and then propagated to the caller.
        /// </summary>
        public DataObject GetComplexVersion(CommandArguments arguments)
        {
            const string QUERY = "select * from dbo.verks()";

            DataSet dsResult;
            try
            {
                dsResult = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }

            return new DataObject(dsResult);
        }

        /// <summary>
        /// The signature is read from column ordinal 0 of the first row, so the name the procedure
        /// gives that column does not matter.
        /// </summary>
        public QueryResult GetSignature(CommandArguments arguments)
        {
            const string QUERY = "execute master..xp_getnewhash";

            DataTable dtResult;
            try
            {
                dtResult = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                return new QueryResult(-1, ex.Message);
            }

            if (dtResult == null || dtResult.Rows.Count <= 0)
            {
                return new QueryResult(-1, "Получение серверной сигнатуры");
            }

            return new QueryResult(0, dtResult.Rows[0][0].ToString());
        }

        /// <summary>
        /// Runs admin_complex_user_po_info in get_info mode and returns all of its result sets,
        /// without checking how many tables came back.
        /// </summary>
        public DataObject GetOrgInfo(CommandArguments arguments)
        {
            const string QUERY = "exec [dbo].[admin_complex_user_po_info] @cMode = 'get_info'";

            DataSet dsResult;
            try
            {
                dsResult = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                throw;
            }

            return new DataObject(dsResult);
        }

        /// <summary>
        /// Runs admin_complex_list in list_license mode and returns all of its result sets
        /// unchecked. Failures are logged and rethrown, as in GetOrgInfo.
        /// </summary>
        public DataObject GetComplexList(CommandArguments arguments)
        {
            const string QUERY = "execute [dbo].[admin_complex_list] @cMode = 'list_license'";

            DataSet dsResult;
            try
            {
                dsResult = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                throw;
            }

            return new DataObject(dsResult);
        }

        public DataObject GetLicenseInfo(CommandArguments arguments)
        {
            // Null arguments or an empty Arguments array throw here, before any connection is
            // created.
            if (arguments == null || arguments.Arguments.Length == 0)
            {
                throw new Exception("Не инициализирована команда активации!");
            }

            const string QUERY = "execute master..xp_getlicenseinfo01 @cContext_or_wpid = @contextOrWpid";

            DataSet dsResult;
            try
            {
                using (SqlConnection connection = new SqlConnection(arguments.ConnectionString))
                using (SqlCommand command = new SqlCommand(QUERY, connection))
                {
                    // SqlCommand counts CommandTimeout in seconds, and a value of 0 means no
                    // limit.
                    command.CommandTimeout = Convert.ToInt32(arguments.CommandTimeout);
                    command.Parameters.AddWithValue("@contextOrWpid", arguments[0] ?? DBNull.Value);
                    dsResult = new DataSet();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        // Fill opens the closed connection itself and closes it again, so no
                        // explicit Open is needed.
                        adapter.Fill(dsResult);
                    }
                }
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка инициализации формы активации!", ex);
                throw;
            }

            return new DataObject(dsResult);
        }

        /// <summary>
        /// Submits the key in the first argument and passes back the RET_CODE and TITLE of the
        /// first result row, as TestXpks does. Single quotes in the key are doubled before it goes
        /// into the literal, so ab'c is sent as 'ab''c'.
        /// </summary>
        public QueryResult SetNewKey(CommandArguments arguments)
        {
            // Null arguments or no arguments throw before any SQL is built.
            if (arguments == null || arguments.Arguments.Length == 0)
                throw new Exception("Не инициализирована команда активации!");

            string QUERY = string.Format("execute master..xp_setnewkey '{0}'", Convert.ToString(arguments[0]).Replace("'", "''"));

            DataTable dtResult;
            try
            {
                dtResult = QueryHelper.ExecuteDataTable(arguments.ConnectionString, arguments.CommandTimeout, QUERY);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка активации комплекса!", ex);
                return new QueryResult(-1, ex.Message);
            }

            if (dtResult == null || dtResult.Rows.Count <= 0)
            {
                return new QueryResult(-1, "Ошибка активации комплекса!");
            }

            int retCode;
            int.TryParse(dtResult.Rows[0]["RET_CODE"].ToString(), out retCode);
            string title = dtResult.Rows[0]["TITLE"].ToString();

            Loggers.Main.InfoFormat("{0}: {1}", retCode, title);

            return new QueryResult(retCode, title);
        }
    }
}
