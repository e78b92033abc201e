/*
 * Reads a document list through DOCUMENTLIST, with parameters bound from the first two arguments.
 * When the object code starts with DICTIONARY_CLASSIFICATOR_ITEM, a classificator GUID is added to
 * the result. Deletion fills a temporary table of links and then runs a caller-supplied batch on
 * the same connection, so that batch can read those links.
 */
using System;
using System.Data;

using Allabex.DwhCore.Data;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.Utils;
using System.Data.SqlClient;
using System.Text;

namespace Allabex.DwhCore.DomainObjects
{
    public class DocumentListHelper
    {
        /// <summary>
        /// Возвращает список документов
        /// </summary>
        public DocumentList GetDocumentList(CommandArguments arguments)
        {
            // 1 - список документов
            const string queryString = "exec DOCUMENTLIST @cObjCode=@cObjCode, @nLink=@nLink";

            Loggers.Main.DebugFormat("Получение списка документов. {0} [@cObjCode={1}, @nLink={2}]", queryString, arguments.Arguments[0], arguments.Arguments[1]);

            DataSet dataSet;

            try
            {
                using (SqlConnection connection = new SqlConnection(arguments.ConnectionString))
                using (SqlCommand command = new SqlCommand(queryString, connection))
                {
                    command.CommandTimeout = arguments.CommandTimeout;
                    // The object code is sent as text. A null link is sent as DBNull, so @nLink
                    // reaches the procedure as SQL NULL.
                    command.Parameters.AddWithValue("@cObjCode", Convert.ToString(arguments.Arguments[0]));
                    command.Parameters.AddWithValue("@nLink", arguments.Arguments[1] ?? DBNull.Value);
                    dataSet = new DataSet();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dataSet);
                    }
                }
            }
            catch (SqlException ex)
            {
                Loggers.Main.ErrorFormat("Ошибка при получении списка документов{2}query: {0}{2}{1}", queryString, ex, Environment.NewLine);
                throw;
            }

            if (dataSet == null || dataSet.Tables.Count < 1)
            {
                throw new IncorrectSqlResultException("Датасет со списком документов не содержит таблиц");
            }

            DocumentList result = new DocumentList();
            result.Documents = dataSet.Tables[0];
            // For an object code such as DICTIONARY_CLASSIFICATOR_ITEM-x-123, the third
            // dash-separated part, 123, is passed as the link to CacheHelper. CacheHelper runs its
            // query on a connection of its own.
            if (arguments.Arguments[0].ToString().StartsWith("DICTIONARY_CLASSIFICATOR_ITEM"))
            {
                result.Guid = new CacheHelper().GetClassificatorGuidByLink(arguments, arguments.Arguments[0].ToString().Split('-')[2]);
            }

            return result;
        }
        /// <summary>
        /// Удаляет документ
        /// </summary>
        public String[] DeleteDocumentList(CommandArguments arguments)
        {
            // Arguments[0] is a byte array that ObjectSerializer turns back into a string array of
            // links. Arguments[1] is the batch run after them.
            String[] documentLinkList = ObjectSerializer.Deserialize(arguments.Arguments[0] as byte[], typeof(String[])) as String[];
            String querySQL = (String)arguments[1];

            // Builds one batch: it creates #t_doc_links, then adds one INSERT per link with quotes
            // doubled. For example, the links 5 and o'k produce VALUES ('5') and VALUES ('o''k').
            StringBuilder querySB = new StringBuilder("CREATE TABLE #t_doc_links (link [varchar](100) NULL) ");
            foreach (String documentLink in documentLinkList) querySB.AppendFormat("INSERT INTO #t_doc_links (link) VALUES ('{0}')", (documentLink ?? string.Empty).Replace("'", "''"));

            String queryString = querySB.ToString();
            Loggers.Main.DebugFormat("Удаление списка документов. {0}", queryString);

            // Both batches run on one opened connection, so the temporary table created by the
            // first batch still exists when querySQL runs.
            using (SqlConnection conn = new SqlConnection(arguments.ConnectionString))
            {
                conn.Open();
                QueryHelper.ExecuteNonQuery(conn, arguments.CommandTimeout, queryString);
                QueryHelper.ExecuteNonQuery(conn, arguments.CommandTimeout, querySQL);
                conn.Close();
            }

            // The method always returns null, so completion is signalled only by the absence of an
            // exception.
            return null;
        }
    }
}
