/*
 * Reads and writes the system event journal and its selection settings through stored procedures
 * and the neo_get_val and neo_set_val functions, building each statement as text for QueryHelper.
 * The settings are stored under the object DOCUMENTS_SYS_EVENTS. SetConditions writes the period
 * bounds and then calls GetConditions, so the caller receives the values as read back. In the
 * methods that have a try block, failures are logged and rethrown, unlike ELMHelper, and LogOut
 * wraps the failure in a new Exception.
 */
using System;
using System.Data;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public class SysEventsHelper
    {
        private const String query = "exec g_adm_sys_events @nMode =5, @nCondition =";

        public DataTable GetActions(CommandArguments arguments)
        {
            Loggers.Main.InfoFormat("Получение журнала системных событий.", query + arguments.Arguments[0].ToString());

            DataSet data = null;
            try
            {
                data = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, query + "'" + arguments.Arguments[0].ToString().Replace("'", "''") + "'");
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при получении журнала системных событий.", ex);
                throw;
            }


            if (data == null || data.Tables.Count < 1)
            {
                Loggers.Main.Debug("При выборке журнала системных событий ничего не получено, возвращаем пустую структуру.");
                return null;
            }


            return data.Tables[0];

        }

        /// <summary>
        /// Runs four separate scalar queries, one per setting, and stores each result as text in
        /// the matching ReportQueryConditions field. Only the connection string and timeout of
        /// arguments are used. If any query fails, the partly filled object is discarded and the
        /// exception is rethrown.
        /// </summary>
        public ReportQueryConditions GetConditions(CommandArguments arguments)
        {
            Loggers.Main.InfoFormat("Получение условий выборки журнала системных событий.");
            
            String queryBegin = "select dbo.neo_get_val('DOCUMENTS_SYS_EVENTS','NASTR_BEGIN_DATE_EVENTS', 0)";
            String queryEnd = "select dbo.neo_get_val('DOCUMENTS_SYS_EVENTS','NASTR_END_DATE_EVENTS', 0)";
            String querySnames = "select dbo.neo_get_val('DOCUMENTS_SYS_EVENTS','SNAME', 0)";
            String queryImages = "select dbo.neo_get_val('DOCUMENTS_SYS_EVENTS','EX_ATTRIBUTES', 0)";
            
            ReportQueryConditions conditions = new ReportQueryConditions();
            
            try
            {

                conditions.st_Datebegin = QueryHelper.GetScalar(arguments.ConnectionString, arguments.CommandTimeout, queryBegin).ToString();
                conditions.st_Dateend = QueryHelper.GetScalar(arguments.ConnectionString, arguments.CommandTimeout, queryEnd).ToString();
                conditions.snames = QueryHelper.GetScalar(arguments.ConnectionString, arguments.CommandTimeout, querySnames).ToString();
                conditions.images = QueryHelper.GetScalar(arguments.ConnectionString, arguments.CommandTimeout, queryImages).ToString();
                
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при получении условий выборки журнала системных событий.", ex);
                throw;
            }


            return conditions;
        }

        /// <summary>
        /// Arguments[0] becomes the begin date and Arguments[1] the end date, each with its quotes
        /// doubled; both must be non-null. The begin value is written first. On any failure, the
        /// exception is logged and rethrown, and nothing is read back.
        /// </summary>
        public ReportQueryConditions SetConditions(CommandArguments arguments)
        {
            Loggers.Main.InfoFormat("Установка условий выборки журнала системных событий.", query + arguments.Arguments[0].ToString());

            String queryBegin = "exec neo_set_val @CodeObject='DOCUMENTS_SYS_EVENTS', @CodeProperty='NASTR_BEGIN_DATE_EVENTS', @Value='"+arguments.Arguments[0].ToString().Replace("'", "''")+"', @USER = 0";
            String queryEnd = "exec neo_set_val @CodeObject='DOCUMENTS_SYS_EVENTS', @CodeProperty='NASTR_END_DATE_EVENTS', @Value='"+arguments.Arguments[1].ToString().Replace("'", "''")+"', @USER = 0";

            try
            {
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout, queryBegin);
                QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout, queryEnd);
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка при записи установок комплекса.", ex);
                throw;
            }

            // Reads the values back, so the caller gets what the database now returns rather than
            // its own inputs.
            return GetConditions(arguments);
        }
        /// <summary>
        /// Records the log-in and, in the same batch, updates the NASTR_RASH_DATE setting. Failures
        /// are rethrown, not turned into false as in ELMHelper.
        /// </summary>
        public object LogIn(CommandArguments args)
        {
            Loggers.Main.InfoFormat("Авторизация пользователя");

            try
            {
                // После авторизации меняем дату устройства учета на текущую, если это необходимо
                string query = "exec [dbo].[ELM_ADDEVENT] @TYPE  = 2, @CATEGORY  = 'Пользователи', @MESSAGE = 'Регистрация пользователя', @ACTION = 10; ";
                // Style 112 formats today as yyyymmdd in char(8). The check-and-set runs twice,
                // once with Null and once with 0 as the user argument. Each run sets the date only
                // when its NASTR_RASH_CHANGE_DATE flag is 1 and the stored date differs from
                // today.
                query += "declare @cDate char(8); select @cDate = convert(char(8), getdate(), 112); if dbo.get_val('NASTR_RASH_CHANGE_DATE','BIT_VALUE',Null) = 1 and dbo.get_val('NASTR_RASH_DATE','DATE_VALUE', Null)<>@cDate exec set_val @cObj = 'NASTR_RASH_DATE', @cProp = 'DATE_VALUE', @nUsers = Null, @Value = @cDate; if dbo.get_val('NASTR_RASH_CHANGE_DATE','BIT_VALUE',0) = 1 and dbo.get_val('NASTR_RASH_DATE','DATE_VALUE', 0)<>@cDate exec set_val @cObj = 'NASTR_RASH_DATE', @cProp = 'DATE_VALUE', @nUsers = 0, @Value = @cDate";
                QueryHelper.ExecuteNonQuery(args.ConnectionString, args.CommandTimeout, query);
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка авторизации пользователя.", ex);
                throw;
            }

        }
        
        /// <summary>
        /// Records the log-out event. A failure is logged and rethrown wrapped in a new Exception,
        /// with the original kept as the inner exception.
        /// </summary>
        public object LogOut(CommandArguments args)
        {
            Loggers.Main.InfoFormat("Авторизация пользователя в комплексе.");

            try
            {
                string query = "exec [dbo].[ELM_ADDEVENT] @TYPE  = 2, @CATEGORY  = 'Пользователи', @MESSAGE = 'Окончание работы', @ACTION = 11";
                QueryHelper.ExecuteNonQuery(args.ConnectionString, args.CommandTimeout, query);
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка выхода пользователя из комплекса.", ex);
                throw new Exception("Ошибка выхода пользователя из комплекса.", ex);
            }
        }
        /// <summary>
        /// Reads the CASE_VALUE property of the object whose code is Arguments[0]. Convert.ToString
        /// keeps a null argument from throwing here. The scalar is returned as text.
        /// </summary>
        public object GetNastCaseValue(CommandArguments args)
        {
            string query = string.Format("select dbo.neo_get_val('{0}','CASE_VALUE', 0)", Convert.ToString(args.Arguments[0]).Replace("'", "''"));
            return QueryHelper.GetScalar(args.ConnectionString, args.CommandTimeout, query).ToString();
        }
    }
}
