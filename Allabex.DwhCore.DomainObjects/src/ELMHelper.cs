/*
 * Runs the ELM_ event-log procedures by building exec statements as text and passing them to
 * QueryHelper with the caller's connection string and timeout. SelectEvents and Clear turn
 * positional arguments into named parameters and leave out the ones that are null; SelectCatalogs
 * takes no parameters. LogIn and LogOut write fixed events and report failure by returning false
 * instead of throwing. The class holds no state, so the methods can be called in any order.
 */
using System;
using System.Text;
using System.Data;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public class ELMHelper
    {
        public DataSet SelectEvents(CommandArguments arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            
            // An empty argument array skips this check and selects without filters; otherwise 14
            // values are required, in the order the parameters are appended.
            if (arguments.Arguments.Length > 0 && arguments.Arguments.Length < 14)
            {
                throw new ArgumentNullException("Не передано достаточное число параметров");
            }
            // The values are copied, so doubling quotes below leaves the caller's array as it was.
            arguments = new CommandArguments { ConnectionString = arguments.ConnectionString, CommandTimeout = arguments.CommandTimeout,
                Arguments = arguments.Arguments.Length == 0 ? new object[14] : (object[])arguments.Arguments.Clone() };
            // Doubles quotes in string arguments. Non-string values are formatted without escaping.
            for (int i = 0; i < arguments.Arguments.Length; i++)
            {
                if (arguments.Arguments[i] != null && arguments.Arguments[i] is string)
                {
                    string value = arguments.Arguments[i].ToString();
                    if (value.IndexOf("'") >= 0)
                        arguments.Arguments[i] = value.Replace("'", "''");
                }
            }
            StringBuilder sb = new StringBuilder(255);
            sb.Append("exec ELM_SELECTEVENTS ");
            if (arguments.Arguments[0] != null)
                sb.Append(String.Format("@RECCOUNT = '{0}', ", arguments.Arguments[0]));
            if (arguments.Arguments[1] != null)
                sb.Append(String.Format("@PAGENO = '{0}', ", arguments.Arguments[1]));
            if (arguments.Arguments[2] != null)
                sb.Append(String.Format("@RECINPAGE = '{0}', ", arguments.Arguments[2]));
            if (arguments.Arguments[3] != null)
                sb.Append(String.Format("@PERIODSTART = '{0}', ", arguments.Arguments[3]));
            if (arguments.Arguments[4] != null)
                sb.Append(String.Format("@PERIODEND = '{0}', ", arguments.Arguments[4]));
            if (arguments.Arguments[5] != null)
                sb.Append(String.Format("@EVENTTYPE = '{0}', ", arguments.Arguments[5]));
            if (arguments.Arguments[6] != null)
                sb.Append(String.Format("@category = '{0}', ", arguments.Arguments[6]));
            if (arguments.Arguments[7] != null)
                sb.Append(String.Format("@PCNAME = '{0}', ", arguments.Arguments[7]));
            if (arguments.Arguments[8] != null)
                sb.Append(String.Format("@USERNAME = '{0}', ", arguments.Arguments[8]));
            if (arguments.Arguments[9] != null)
                sb.Append(String.Format("@MESSAGE = '{0}', ", arguments.Arguments[9]));
            if (arguments.Arguments[10] != null)
                sb.Append(String.Format("@OBJECT = '{0}', ", arguments.Arguments[10]));
            if (arguments.Arguments[11] != null)
                sb.Append(String.Format("@ACTION = '{0}', ", arguments.Arguments[11]));
            if (arguments.Arguments[12] != null)
                sb.Append(String.Format("@SORT_COLUMN = '{0}', ", arguments.Arguments[12]));
            if (arguments.Arguments[13] != null)
                sb.Append(String.Format("@SORT_ORDER = '{0}', ", arguments.Arguments[13].ToString().Replace("'", "''")));
            // This is always appended last, so the ", " left by the previous parameter is followed
            // by a value and no trimming is needed. With no filters it is the only parameter.
            sb.Append("@WITHNOLOCK = 1");

            return QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, sb.ToString());
        }
        
        /// <summary>
        /// Ignores Arguments and uses only the connection string and timeout.
        /// </summary>
        public DataSet SelectCatalogs(CommandArguments arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            string query = "exec ELM_SELECTCATEGORIES";
            
            return QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, query);
        }
        
        /// <summary>
        /// Index 0 is the period start and index 1 the period end. Both are read, so the array
        /// needs at least two entries even when both are null. Quotes are doubled after ToString,
        /// so non-string values are escaped here too.
        /// </summary>
        public Object Clear(CommandArguments arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }
            
            StringBuilder sb = new StringBuilder(255);
            sb.Append("exec ELM_CLEAREVENTS ");
            if (arguments.Arguments[0] != null)
                sb.Append(String.Format("@PERIODSTART = '{0}', ", arguments.Arguments[0].ToString().Replace("'", "''")));
            if (arguments.Arguments[1] != null)
                sb.Append(String.Format("@PERIODEND = '{0}', ", arguments.Arguments[1].ToString().Replace("'", "''")));

            // The bare command with its trailing space is 21 characters, and each parameter adds
            // far more than 4. A length above 25 therefore means at least one parameter was
            // appended, and its trailing ", " is cut. With neither value given, the command runs
            // with no parameters.
            if (sb.Length > 25)
                sb.Remove(sb.Length - 2, 2);
            return QueryHelper.ExecuteNonQuery(arguments.ConnectionString, arguments.CommandTimeout, sb.ToString());
        }
        
        /// <summary>
        /// Logs the log-in as a type 2 event with fixed text. Any exception is logged and turned
        /// into false rather than rethrown. This includes a null args, because it is first
        /// dereferenced inside the try.
        /// </summary>
        public Object LogIn(CommandArguments args)
        {
            Loggers.Main.InfoFormat("Авторизация пользователя");

            try
            {
                string query = @"exec [ELM_ADDEVENT] @TYPE = 2, 
					@CATEGORY = 'Комплекс\Действия пользователей',
					@MESSAGE = 'Успешно зарегистрировался в комплексе',
					@OBJECT  = 'SYSTEM',
					@ACTION = 'Log in'";

                QueryHelper.ExecuteNonQuery(args.ConnectionString, args.CommandTimeout, query);
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка авторизации пользователя.", ex);
                return false;
            }

        }
        
        /// <summary>
        /// Works like LogIn but records the log-out event; failures also give false.
        /// </summary>
        public Object LogOut(CommandArguments args)
        {
            Loggers.Main.InfoFormat("Авторизация пользователя в комплексе.");

            try
            {
                string query = @"exec [ELM_ADDEVENT] @TYPE = 2, 
				@CATEGORY = 'Комплекс\Действия пользователей',
				@MESSAGE = 'Выход из комплекса',
				@OBJECT  = 'SYSTEM',
				@ACTION = 'Log out'";

                QueryHelper.ExecuteNonQuery(args.ConnectionString, args.CommandTimeout, query);
                return true;
            }
            catch (Exception ex)
            {
                Loggers.Main.Error("Ошибка выхода пользователя из комплекса.", ex);
                return false;
            }
        }
    }
}
