/*
 * Fetches the navigator context menu for one object as a DataSet by running get_doc_menu with both
 * visibility flags set to 1. The object code and node type come by position from CommandArguments,
 * which also supplies the connection string and timeout passed to QueryHelper.
 */
using System;
using System.Data;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Utils;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects {
    public class NavigatorContextMenuHelper {//Работа с контекстным меню навигатора
        public DataSet GetMenu(CommandArguments arguments) {//Получение контекстного меню
            // Exactly two arguments are required, object code and then node type, and each is
            // turned into text with ToString.
            if (arguments == null || arguments.Arguments == null || arguments.Arguments.Length != 2) {
                throw new Exception("Некорректные параметры получения контекстного меню.");
            }
            string code = arguments.Arguments[0].ToString();
            string nodeType = arguments.Arguments[1].ToString();

            // Single quotes are doubled so each value stays inside its quoted SQL literal; for
            // example a'b becomes a''b.
            string query = String.Format(@"exec get_doc_menu @cObjCode = '{0}', @nVisible = 1, @nBVisible = 1 , @cObjNodeType = '{1}'", code.Replace("'", "''"), nodeType.Replace("'", "''"));

            Loggers.Main.InfoFormat("Получаем контекстное меню: [{0}]", query);

            var result = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, query);
            // A null result is only logged; the caller receives null as it is.
            if (result == null) {
                Loggers.Main.Debug("При выборке контекстного меню ничего не получено, возвращаем пустую структуру.");
            }
            return result;
        }
    }
}
