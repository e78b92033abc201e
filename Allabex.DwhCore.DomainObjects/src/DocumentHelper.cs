/*
 * Loads, saves and checks documents through stored procedures. GetDocument runs DOC_EDIT and
 * renames the returned tables using the alias list held in the first table. SaveDocument and
 * ControlDocument first run a caller-supplied SQL batch, then run SAVE_DOC or DOC_CONTROL on the
 * same open connection. Because both run in one session, session objects such as temporary tables
 * created by the batch are visible to the procedure. Results are read from fixed table, row and
 * column positions.
 */
using System;
using System.Data;

using Allabex.DwhCore.Utils;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Logging;
using System.Data.SqlClient;

namespace Allabex.DwhCore.DomainObjects
{
    public class DocumentHelper
    {       
        #region Функции для работы с объектом Document

        /// <summary>
        /// Возвращает документ
        /// </summary>
        public Document GetDocument(CommandArguments arguments)
        {
            if (arguments == null)
            {
                throw new Exception("Ошибка при получении документа, не заданы аргументы команды.");
            }

            // Arguments[0] must be a boxed int and Arguments[1] a string or null; otherwise these
            // casts throw InvalidCastException.
            int link = (int)arguments.Arguments[0];
            string objectCode = (string)arguments.Arguments[1];

            // A null object code becomes an empty literal, and quotes are doubled, so a'b is sent
            // as @cObjCode='a''b'.
            string queryString = string.Format("exec DOC_EDIT @nLink={0}, @cObjCode='{1}'"
                                               , link
                                               , (objectCode ?? string.Empty).Replace("'", "''"));

            Loggers.Main.DebugFormat("Получение данных документа. {0}", queryString);

            DataSet dataSet = QueryHelper.ExecuteDataSet(arguments.ConnectionString, arguments.CommandTimeout, queryString);

            if (dataSet == null || dataSet.Tables.Count < 1)
            {
                throw new IncorrectSqlResultException("Датасет с данными документа не содержит ни одной таблицы");
            }

            // The link passed in is stored on the returned Document alongside the renamed dataset.
            return BuildFlatDocumentObject(dataSet, link);
        }

        /// <summary>
        /// Переименовывает таблицы набора данных (сформированного процедурой [dbo].[DOC_EDIT])
        /// по псевдонимам, перечисленным в первой таблице.
        /// </summary>
        static Document BuildFlatDocumentObject(DataSet dataSet, int link)
        {
            Document result = new Document();

            result.Data = dataSet;

            result.Link = link;

            // Table 0 holds one alias row for each following table: row k names table k+1 from its
            // calias column. For example, two alias rows rename tables 1 and 2. The renaming
            // happens in place on the dataset that becomes result.Data, and table 0 keeps its own
            // name.
            int i = 1;
            foreach (DataRow aliasRow in dataSet.Tables[0].Rows)
            {
                dataSet.Tables[i].TableName = aliasRow["calias"].ToString();
                i++;
            }

            return result;
        }

        /// <summary>
        /// Сохраняет документ
        /// </summary>
        public Document.SaveResult SaveDocument(CommandArguments arguments)
        {
            // Arguments[0] is the object code. Arguments[1] is a SQL batch that is executed
            // exactly as given before SAVE_DOC.
            string objectCode = (string)arguments.Arguments[0];
            string savingQueryString = string.Format("exec SAVE_DOC @cObjCode='{0}'", (objectCode ?? string.Empty).Replace("'", "''"));

            string savingControlQueryString = (string)arguments.Arguments[1];

            DataSet queryResults;
            // The using block disposes the connection even if either call throws. The explicit
            // Close is reached only when both calls succeed.
            using(SqlConnection sqlCon = new SqlConnection(arguments.ConnectionString))
            {
                sqlCon.Open();
                QueryHelper.ExecuteNonQuery(sqlCon, arguments.CommandTimeout, savingControlQueryString);
                queryResults = QueryHelper.ExecuteDataSet(sqlCon, arguments.CommandTimeout, savingQueryString);
                sqlCon.Close();
            }

            // The saved link is read from the first row of table 0 and the HTML from the first row
            // of table 1. The casts require link to be an int and htmlcode to be a non-NULL
            // string.
            if (queryResults.Tables.Count < 2)
            {
                throw new IncorrectSqlResultException("Датасет с результатами контроля не содержит необходимого количества таблиц.");
            }

            return new Document.SaveResult() {
                Link = (int)queryResults.Tables[0].Rows[0]["link"],
                HtmlCode = (string)queryResults.Tables[1].Rows[0]["htmlcode"]
            };
        }

        /// <summary>
        /// Follows the same sequence as SaveDocument but calls DOC_CONTROL, and the tables swap
        /// roles: table 0 supplies htmlCode, while table 1 supplies chk and link.
        /// </summary>
        public Document.ControlResult ControlDocument(CommandArguments arguments)
        {
            string objectCode = (string)arguments.Arguments[0];

            // There is no exec keyword; SQL Server still runs a procedure named as the first
            // statement of a batch.
            string controlQueryString = string.Format("DOC_CONTROL @cObjCode='{0}'", (objectCode ?? string.Empty).Replace("'", "''"));

            string savingControlQueryString = (string)arguments.Arguments[1];

            DataSet queryResults;
            using (SqlConnection sqlCon = new SqlConnection(arguments.ConnectionString))
            {
                sqlCon.Open();
                QueryHelper.ExecuteNonQuery(sqlCon, arguments.CommandTimeout, savingControlQueryString);
                queryResults = QueryHelper.ExecuteDataSet(sqlCon, arguments.CommandTimeout, controlQueryString);               
                sqlCon.Close();
            }

            if (queryResults.Tables.Count < 2)
            {
                throw new IncorrectSqlResultException("Датасет с результатами сохранения не содержит необходимого количества таблиц.");
            }

            // chk is unboxed directly to Document.ControlState, so the column's boxed type must
            // match the enum's underlying type.
            return new Document.ControlResult()
            {
                State = (Document.ControlState)queryResults.Tables[1].Rows[0]["chk"],
                Link = (int)queryResults.Tables[1].Rows[0]["link"],
                HtmlCode = (string)queryResults.Tables[0].Rows[0]["htmlCode"]
            };
        }
        #endregion
    }
}
