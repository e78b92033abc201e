/*
 * Runs SQL Server commands and writes DataSet changes and stored files back to tables keyed by a
 * LINK column. The command helpers build each command through CreateCommand with the caller's
 * command type and timeout, and every string-based overload opens its own connection, delegates to
 * the SqlConnection overload, then disposes the connection. UpdateLineDataSetWithTran and
 * StoreFile each open one connection and one transaction. They pass values as parameters, read a
 * new row's LINK back as MAX(LINK) inside that transaction, and roll back and rethrow on any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Allabex.DwhCore.Data
{
    /// <summary>
    /// Выполнение команд на SQL Server, которым пользуется QueryHelper.
    /// Перегрузки со строкой подключения открывают и закрывают своё подключение;
    /// перегрузки с SqlConnection работают на открытом подключении и оставляют его открытым,
    /// так что временные таблицы (#temp) доживают до следующего вызова.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// The identity key column: left out of INSERT column lists and UPDATE SET lists, used in
        /// every WHERE clause, and read back after inserts.
        /// </summary>
        private const string LinkColumn = "LINK";

        /// <summary>
        /// The transaction may be null for the plain helpers. The timeout is in seconds, and
        /// ADO.NET treats 0 as no limit.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, SqlTransaction transaction,
            CommandType commandType, string commandText, int commandTimeout)
        {
            SqlCommand command = new SqlCommand(commandText, connection, transaction);
            command.CommandType = commandType;
            command.CommandTimeout = commandTimeout;
            return command;
        }

        /// <summary>
        /// Первое поле первой строки результата; NULL возвращается как DBNull.Value.
        /// </summary>
        public static object ExecuteScalar(string connectionString, CommandType commandType,
            string commandText, int commandTimeout)
        {
            // Disposing the connection on return closes it, so any #temp table this command
            // creates is gone after the call.
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, null, commandType, commandText, commandTimeout))
                    return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Выполняет команду на открытом подключении, подключение остаётся открытым.
        /// </summary>
        /// <returns>Число затронутых строк.</returns>
        public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType,
            string commandText, int commandTimeout)
        {
            using (SqlCommand command = CreateCommand(connection, null, commandType, commandText, commandTimeout))
                return command.ExecuteNonQuery();
        }

        /// <returns>Число затронутых строк.</returns>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType,
            string commandText, int commandTimeout)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // The outer using closes the connection once the row count has been returned.
                return ExecuteNonQuery(connection, commandType, commandText, commandTimeout);
            }
        }

        /// <summary>
        /// Заполняет DataSet всеми наборами результата; таблицы называются так, как их называет
        /// SqlDataAdapter: Table, Table1, Table2...
        /// Подключение остаётся открытым.
        /// </summary>
        public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType,
            string commandText, int commandTimeout)
        {
            // SqlDataAdapter.Fill leaves an already open connection open, which is what lets the
            // caller keep #temp tables across calls.
            using (SqlCommand command = CreateCommand(connection, null, commandType, commandText, commandTimeout))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType,
            string commandText, int commandTimeout)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                return ExecuteDataset(connection, commandType, commandText, commandTimeout);
            }
        }

        /// <summary>
        /// Сохраняет изменённые строки таблиц, перечисленных через ';' в
        /// ds.ExtendedProperties["OrderForUpdate"], в этом порядке и в одной транзакции.
        /// LINK - identity: в INSERT не передаётся, а для новой строки читается обратно как
        /// MAX(LINK) и записывается в строку (связи DataSet переносят его в подчинённые строки).
        /// После фиксации транзакции изменения DataSet принимаются.
        /// </summary>
        public static DataSet UpdateLineDataSetWithTran(DataSet ds, string connectionString)
        {
            // Split keeps empty entries, so "A;B;" yields "A", "B" and "". If the property is
            // missing, ToString on null throws before any connection is opened.
            string[] tableNames = ds.ExtendedProperties["OrderForUpdate"].ToString().Split(';');
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTransaction transaction = connection.BeginTransaction();
                try
                {
                    foreach (string tableName in tableNames)
                    {
                        // Empty names from a trailing or doubled ';' are skipped rather than
                        // looked up.
                        if (tableName.Length == 0)
                            continue;
                        DataTable table = ds.Tables[tableName];
                        // Tables are written in the listed order. Listing a parent table before
                        // its child lets the parent's read-back LINK reach child rows before those
                        // rows are inserted.
                        foreach (DataRow row in table.Rows)
                        {
                            // Unchanged and Detached rows match no case and send no statement.
                            switch (row.RowState)
                            {
                                case DataRowState.Added:
                                    InsertRow(row, tableName, connection, transaction);
                                    break;
                                case DataRowState.Modified:
                                    UpdateRow(row, tableName, connection, transaction);
                                    break;
                                case DataRowState.Deleted:
                                    DeleteRow(row, tableName, connection, transaction);
                                    break;
                            }
                        }
                    }
                    // Commit runs only after every listed table has been written, so a failure on
                    // any row undoes all earlier rows too.
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
            // Runs only on success and after the connection is closed: deleted rows are removed
            // and the rest become Unchanged. After a failure the DataSet keeps its row states.
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// Все столбцы таблицы, кроме LINK.
        /// </summary>
        private static List<DataColumn> ValueColumns(DataTable table)
        {
            // The case-insensitive match also drops columns named "Link" or "link".
            List<DataColumn> columns = new List<DataColumn>();
            foreach (DataColumn column in table.Columns)
                if (!string.Equals(column.ColumnName, LinkColumn, StringComparison.OrdinalIgnoreCase))
                    columns.Add(column);
            return columns;
        }

        private static void InsertRow(DataRow row, string tableName, SqlConnection connection, SqlTransaction transaction)
        {
            List<DataColumn> columns = ValueColumns(row.Table);
            string[] names = new string[columns.Count];
            string[] values = new string[columns.Count];
            using (SqlCommand command = new SqlCommand(null, connection, transaction))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    names[i] = columns[i].ColumnName;
                    // Parameters are numbered by column position. For columns NAME and CODE this
                    // gives INSERT INTO T (NAME, CODE) VALUES (@p0, @p1).
                    values[i] = "@p" + i;
                    // AddWithValue infers the SQL type from the cell's value, and a DBNull cell is
                    // sent as NULL.
                    command.Parameters.AddWithValue(values[i], row[columns[i]]);
                }
                command.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                    tableName, string.Join(", ", names), string.Join(", ", values));
                command.ExecuteNonQuery();
            }
            // A table without a LINK column gets no read-back, and its row keeps its in-memory
            // values.
            if (!row.Table.Columns.Contains(LinkColumn))
                return;
            // The largest LINK in the table is taken as the new row's key and written into the
            // row, changing its current key value.
            using (SqlCommand command = new SqlCommand(string.Format("SELECT MAX(LINK) FROM {0}", tableName), connection, transaction))
                row[LinkColumn] = command.ExecuteScalar();
        }

        private static void UpdateRow(DataRow row, string tableName, SqlConnection connection, SqlTransaction transaction)
        {
            List<DataColumn> columns = ValueColumns(row.Table);
            string[] sets = new string[columns.Count];
            using (SqlCommand command = new SqlCommand(null, connection, transaction))
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    sets[i] = string.Format("{0} = @p{1}", columns[i].ColumnName, i);
                    command.Parameters.AddWithValue("@p" + i, row[columns[i]]);
                }
                // The Original version is used, so a row whose LINK was edited in memory still
                // matches its stored row. LINK itself is never in the SET list.
                command.Parameters.AddWithValue("@link", row[LinkColumn, DataRowVersion.Original]);
                command.CommandText = string.Format("UPDATE {0} SET {1} WHERE LINK = @link",
                    tableName, string.Join(", ", sets));
                command.ExecuteNonQuery();
            }
        }

        private static void DeleteRow(DataRow row, string tableName, SqlConnection connection, SqlTransaction transaction)
        {
            using (SqlCommand command = new SqlCommand(string.Format("DELETE FROM {0} WHERE LINK = @link", tableName), connection, transaction))
            {
                // A deleted row has no Current version, so only its Original LINK can be read.
                command.Parameters.AddWithValue("@link", row[LinkColumn, DataRowVersion.Original]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Сохраняет файл (байты и расширение) в строку таблицы.
        /// Если link равен null или DBNull, добавляется новая строка, и link получает её LINK.
        /// </summary>
        public static void StoreFile(string tableName, string columnName, ref object link,
            byte[] value, string extention, string connectionString, int commandTimeout)
        {
            // Both null and DBNull mean there is no row yet, so an INSERT is sent instead of an
            // UPDATE.
            bool isNew = link == null || link == DBNull.Value;
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlTransaction transaction = connection.BeginTransaction();
                try
                {
                    string sql = isNew
                        ? string.Format("INSERT INTO {0} ({1}, EXTENTION) VALUES (@data, @ext)", tableName, columnName)
                        : string.Format("UPDATE {0} SET {1} = @data, EXTENTION = @ext WHERE LINK = @link", tableName, columnName);
                    using (SqlCommand command = CreateCommand(connection, transaction, CommandType.Text, sql, commandTimeout))
                    {
                        // Size -1 makes the parameter varbinary(max), so content of any length is
                        // sent, and a null array is stored as NULL.
                        command.Parameters.Add("@data", SqlDbType.VarBinary, -1).Value = (object)value ?? DBNull.Value;
                        command.Parameters.AddWithValue("@ext", (object)extention ?? DBNull.Value);
                        if (!isNew)
                            command.Parameters.AddWithValue("@link", link);
                        command.ExecuteNonQuery();
                    }
                    // Starts as the caller's key, so the update path hands back the link
                    // unchanged.
                    object newLink = link;
                    if (isNew)
                        using (SqlCommand command = CreateCommand(connection, transaction, CommandType.Text,
                            string.Format("SELECT MAX(LINK) FROM {0}", tableName), commandTimeout))
                            newLink = command.ExecuteScalar();
                    transaction.Commit();
                    // The caller's link changes only after Commit succeeds, so after a failure it
                    // still holds its old value.
                    link = newLink;
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
    }
}
