using System;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.DwhCore.Data
{
    public class QueryHelper
    {
        public static event EventHandler<BaseQueryEventArgs> BeforeExecuting;

        internal static void FireExecutingEvent(string title, string connectionString,
            string sqlStatement)
        {
            if (BeforeExecuting != null)
                BeforeExecuting(null, new SqlQueryEventArgs(title, connectionString, sqlStatement));
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public static object GetScalar(string connectionString, int commandTimeout,
            string sqlStatement)
        {
            FireExecutingEvent("GetScalar", connectionString, sqlStatement);

            return SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sqlStatement, commandTimeout);
        }
        
        public static int ExecuteNonQuery(SqlConnection sqlConnection, int commandTimeout, string commandText)
        {
            FireExecutingEvent("ExecuteNonQuery", sqlConnection.ConnectionString, commandText);
            return SqlHelper.ExecuteNonQuery(sqlConnection, CommandType.Text, commandText, commandTimeout);
        }

        /// <summary>
        /// Executes the respective command for a given SQL Statement.
        /// </summary>
        /// <param name="connectionString">Connection string to the database.</param>
        /// <param name="commandTimeout">Time in seconds that a stored procedure or normal SQL text take to execute.</param>
        /// <param name="sqlStatement">SQL statement.</param>
        /// <returns>Number of rows affected.</returns>
        public static int ExecuteNonQuery(string connectionString,
            int commandTimeout, string sqlStatement)
        {
            FireExecutingEvent("ExecuteNonQuery", connectionString, sqlStatement);

            return SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sqlStatement, commandTimeout);
        }

        /// <summary>
        /// Executes the given SQL Statement and returns a reader that closes its connection when closed.
        /// </summary>
        /// <param name="connectionString">Connection string to the database.</param>
        /// <param name="sqlStatement">SQL statement.</param>
        /// <returns>Data reader.</returns>
        public static IDataReader ExecuteDataReader(string connectionString, string sqlStatement)
        {
            SqlConnection sqlConnection = new SqlConnection(connectionString);

            sqlConnection.Open();
            try
            {
                SqlCommand cmd = new SqlCommand(sqlStatement, sqlConnection);

                FireExecutingEvent("ExecuteDataReader", connectionString, sqlStatement);

                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                sqlConnection.Close();
                throw;
            }
        }

        public static DataTable ExecuteDataTable(string connectionString, 
            int commandTimeout, string sqlStatement)
        {
            FireExecutingEvent("ExecuteDataTable", connectionString, sqlStatement);
            return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sqlStatement, commandTimeout).Tables[0];
        }

        /// <summary>
        /// Executes the respective command for a given SQL Statement.
        /// </summary>
        /// <param name="connectionString">Connection string to the database.</param>
        /// <param name="commandTimeout">Time in seconds that a stored procedure or normal SQL text take to execute.</param>
        /// <param name="sqlStatement">SQL statement.</param>
        /// <returns>Dataset.</returns>
        public static DataSet ExecuteDataSet(string connectionString, 
            int commandTimeout, string sqlStatement)
        {
            FireExecutingEvent("ExecuteDataSet", connectionString, sqlStatement);

            return SqlHelper.ExecuteDataset(connectionString, CommandType.Text, sqlStatement, commandTimeout);
        }

        /// <summary>
        /// Executes the respective command for a given SQL Statement using the provided SqlConnection.
        /// </summary>
        /// <param name="sqlConnection">Connection object.</param>
        /// <param name="commandTimeout">Time in seconds that a stored procedure or normal SQL text take to execute.</param>
        /// <param name="commandText">SQL statement.</param>
        /// <returns>Dataset.</returns>
        public static DataSet ExecuteDataSet(SqlConnection sqlConnection, int commandTimeout, string commandText)
        {
            FireExecutingEvent("ExecuteDataSet", sqlConnection.ConnectionString, commandText);
            return SqlHelper.ExecuteDataset(sqlConnection, CommandType.Text, commandText, commandTimeout);           
        }

        public static string GetUserObjectPropertyValue(string connectionString, int commandTimeout,
            string aObject, string objectField)
        {
            string sqlStatement =
                string.Format("select dbo.get_val('{0}','{1}', 0)", EscapeLiteral(aObject), EscapeLiteral(objectField));

            FireExecutingEvent("GetUserObjectPropertyValue", connectionString, sqlStatement);

            return SqlHelper.ExecuteScalar(connectionString, CommandType.Text, sqlStatement,commandTimeout) as string;
        }

        public static void SetObjectPropertyValue(string connectionString, int commandTimeout,
            string aObject, string objectField, string fieldValue)
        {
            fieldValue = fieldValue.Replace("'", "''");
            string sqlStatement = string.Format("set_val '{0}', '{1}', 0, '{2}'",
                EscapeLiteral(aObject), EscapeLiteral(objectField), fieldValue);
            FireExecutingEvent("SetObjectPropertyValue", connectionString, sqlStatement);

            SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sqlStatement,
                commandTimeout);
        }

        public static void SetObjectPropertyValue2(string connectionString, int commandTimeout,
            string aObject, string objectField, string fieldValue)
        {
            fieldValue = fieldValue.Replace("'", "''");
            string sqlStatement = string.Format("neo_set_val @CodeObject='{0}', @CodeProperty='{1}', @Value='{2}', @user=0",
                EscapeLiteral(aObject), EscapeLiteral(objectField), fieldValue);
            FireExecutingEvent("SetObjectPropertyValue", connectionString, sqlStatement);

            SqlHelper.ExecuteNonQuery(connectionString, CommandType.Text, sqlStatement,
                commandTimeout);
        }

        public static DataSet UpdateLineDataSetWithTran(DataSet ds, string ConnectionString)
        {
            string sqlStatement = null;
            try
            {
                string[] changeOrders;


                changeOrders = ds.ExtendedProperties["OrderForUpdate"].ToString().Split(';');


                for (int i = changeOrders.Length - 1; i >= 0; i--)
                {
                    string tableName = changeOrders[i];
                    DataTable dtable = ds.Tables[tableName];
                }

                foreach (string tableName in changeOrders)
                {
                    DataTable dtable = ds.Tables[tableName];

                    sqlStatement += dtable.Columns.Contains("LINK") ?
                        string.Format("; select @LINK = MAX(LINK) from {0}", tableName) :
                        "";
                }
            }
            catch (Exception)
            {
                sqlStatement = "Ошибка генерации запроса";
            }
            FireExecutingEvent("UpdateLineDataSetWithTran", ConnectionString, sqlStatement);

            return SqlHelper.UpdateLineDataSetWithTran(ds, ConnectionString);
        }

        /// <summary>
        /// Stores a file into the SQL database table.
        /// If link is DBNull, a new row is inserted instead of updating an existing one.
        /// </summary>
        /// <param name="TableName">Name of the table where file should be stored.</param>
        /// <param name="ColumnName">Name of the columns where file should be stored.</param>
        /// <param name="link">Link to the line where document attach to.</param>
        /// <param name="value">Source for data, that will be stored into the document.</param>
        /// <param name="Extention">Extention of the document file han been stored to.</param>
        /// <param name="ConnectionString">Connection string to the database.</param>
        /// <param name="commandTimeout">Time in seconds that the statement may take to execute.</param>
        public static void StoreFile(string TableName, string ColumnName, ref object link,
            byte[] value, string Extention, 
            string ConnectionString, int commandTimeout)
        {
            string sqlStatement = null;
            try
            {
                if (link == System.DBNull.Value)
                {
                    sqlStatement += string.Format (
                            "insert into {0} ({1}, EXTENTION) values(0x0, '{2}'); select max(LINK) from {0}\n",
                            TableName, ColumnName, Extention);
                }
                else
                {
                    sqlStatement += string.Format(
                            "update {0} set {1} = 0x0, EXTENTION = '{3}' where LINK = {2}\n",
                            TableName, ColumnName, link, Extention);
                }
                sqlStatement +=
                    string.Format("SELECT TEXTPTR({0}) FROM {1} WHERE LINK = {2}\n", ColumnName, TableName, link);
                sqlStatement +=
                    string.Format("SELECT TEXTPTR({0}) FROM {1} WHERE LINK = {2}\n", ColumnName, TableName, link);
                sqlStatement += string.Format("UPDATETEXT {0}.{1} @Pointer @Offset 0 @Bytes", TableName, ColumnName);
            }
            catch
            {
                sqlStatement = "Ошибка генерации запроса";
            }
            FireExecutingEvent("StoreFile", ConnectionString, sqlStatement);

            SqlHelper.StoreFile(TableName, ColumnName, ref link, value, Extention,
                ConnectionString, commandTimeout);
        }
    }
    [Serializable]
    public class QueryResult
    {
        public QueryResult(int result)
            : this(result, string.Empty)
        {
        }

        public QueryResult(int result, string message)
        {
            m_result = result;
            m_message = message;
        }

        private int m_code;
        private string m_message;
        private int m_result;

        public int Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public int Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }
    }
}
