/*
 * Holds a document's data as a DataSet, together with its dwh id and a Guid, and turns that
 * DataSet into INSERT statements for temp tables. SQLScriptsInsert is rebuilt on every read. It
 * first reads optional per-table sync flags from a table named "Table", then skips the "alias"
 * table and any table flagged as nosync. For every live row of the remaining tables it emits one
 * INSERT, writing each value as a SQL literal chosen by the column's type. Data must be set before
 * that property is read, and the nested enum and result classes only carry a state, a link and
 * HTML text.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Xml.Serialization;

namespace Allabex.DwhCore.DomainObjects
{
    [Serializable]
    public class Document
    {
        public enum ControlState
        {
            None = 0,
            Passed = 1,
            Informational = 2,
            Blocking = 3
        }

        [Serializable]
        public class ControlResult
        {
            public ControlState State { get; set; }

            public int Link { get; set; }

            public string HtmlCode { get; set; }
        }

        [Serializable]
        public class SaveResult
        {
            public int Link { get; set; }

            public string HtmlCode { get; set; }
        }

        private DataSet m_data;

        /// <summary>
        /// Датасет с данными документа
        /// </summary>
        public DataSet Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        private int m_link;

        /// <summary>
        /// Ид документа в dwh.
        /// </summary>
        public int Link
        {
            get { return m_link; }
            set { m_link = value; }
        }

        /// <summary>
        /// Получить сгенерированный массив скриптов для вставки данных в БД.
        /// </summary>
        [XmlIgnore]
        public StringCollection SQLScriptsInsert
        {
            // A new collection is built on every read, and XmlIgnore keeps this property out of
            // XML serialization. Reading it while Data is unset fails on m_data.
            get
            {
                var sqlScripts = new StringCollection();
                DataTable tableSetting = null;

                string wherecondition = "";
                // A table named "Table" that has both calias and nosync columns acts as settings,
                // with each row mapping a table name (calias) to a nosync flag. Without both
                // columns, no table is skipped for sync.
                if (m_data.Tables.Contains("Table"))
                {
                    tableSetting = m_data.Tables["Table"];
                    if (tableSetting.Columns.Contains("calias") && tableSetting.Columns.Contains("nosync"))
                    {
                        wherecondition =  "calias = '{0}'";
                    }
                }
                foreach (DataTable table in m_data.Tables)
                {
                    // The alias table is never scripted, whatever the settings say.
                    if (table.TableName == "alias")
                    {
                        continue;
                    }
                    bool bNoSync = false;
                    if (!String.IsNullOrEmpty(wherecondition))
                    {
                        // Only the first settings row whose calias equals this table's name
                        // counts. A missing row, a DBNull flag, or text that Boolean.TryParse
                        // rejects all leave the table included.
                        var selectRow = tableSetting.Select(String.Format(wherecondition, table.TableName));
                        if (selectRow.Length > 0 && selectRow[0]["nosync"] != DBNull.Value)
                        {
                            Boolean.TryParse(selectRow[0]["nosync"].ToString(), out bNoSync);
                        }
                    }
                    if (!bNoSync)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // The column list is rebuilt for each row, so every INSERT names all
                            // columns of the table in column order.
                            var columns = new System.Text.StringBuilder("");
                            // Deleted and detached rows produce no statement, while added,
                            // modified and unchanged rows all do.
                            if (row.RowState != DataRowState.Deleted
                                && row.RowState != DataRowState.Detached)
                            {
                                System.Text.StringBuilder values = new System.Text.StringBuilder("");
                                foreach (DataColumn column in table.Columns)
                                {
                                    columns.AppendFormat("[{0}],", column.ColumnName);
                                    Type ltype = column.DataType;
                                    // The value starts from the cell's text. A DBNull cell gives
                                    // an empty string, which becomes null further down.
                                    string lValue = row[column.ColumnName].ToString();

                                    if (ltype == typeof(Byte[]) && row[column.ColumnName] != DBNull.Value)
                                    {
                                        // Binary values become a hex literal with two upper-case
                                        // digits per byte, so bytes 0x0A and 0xFF give 0x0AFF.
                                        System.Text.StringBuilder hex = new System.Text.StringBuilder("0x");
                                        foreach (Byte nx in (Byte[])row[column.ColumnName])
                                            hex.AppendFormat(CultureInfo.InvariantCulture, "{0:X2}", nx);
                                        lValue = hex.ToString();
                                    }
                                    //заэкранируем апострофы
                                    lValue = lValue.Replace("'", "''");
                                    // Dates are reparsed from their text and written as a CONVERT
                                    // expression holding only the yyyyMMdd digits, so the time of
                                    // day is dropped. Years before 1900 are moved up to 1900 and
                                    // keep their month and day, so year 1 becomes 1900.
                                    if (ltype == typeof(DateTime)
                                        && lValue.Length > 0
                                        && lValue != "null")
                                    {
                                        DateTime dt = DateTime.Parse(lValue);
                                        if (dt.Year < 1900)
                                            dt = dt.AddYears(1900 - dt.Year);
                                        lValue = String.Format("CONVERT(DATETIME, '{0}', 104)", dt.ToString("yyyyMMdd"));
                                    }
                                    // Any empty text, including a DBNull cell of any type, becomes
                                    // the bare keyword null.
                                    if (lValue == "")
                                    {
                                        lValue = "null";
                                    }
                                    if (ltype == typeof(Guid))
                                    {
                                        lValue = "'" + lValue + "'";
                                    }
                                    // Strings and booleans are quoted, so True is written as
                                    // 'True'. A null set above becomes 'null' here and is unquoted
                                    // again further down.
                                    if (ltype == typeof(DBNull)
                                        || ltype == typeof(String)
                                        || ltype == typeof(Boolean))
                                    {
                                        lValue = "'" + lValue + "'";
                                    }
                                    // Commas become dots, and parsable values without a dot get
                                    // .00 appended: 5 becomes 5.00, while 3,5 becomes 3.5. Values
                                    // that fail to parse, such as null, stay as they are.
                                    if (ltype == typeof(Decimal) || ltype == typeof(Double) || ltype == typeof(Single))
                                    {
                                        lValue = lValue.Replace(',', '.');
                                        decimal dec;
                                        if (Decimal.TryParse(lValue, out dec))
                                            if (lValue.IndexOf("null") < 0 && lValue.IndexOf(".") < 0)
                                                lValue += ".00";
                                    }
                                    // A quoted 'null' produced by the string, boolean or Guid
                                    // branches is turned back into SQL null.
                                    if (lValue.IndexOf("null") != -1)
                                    {
                                        lValue = lValue.Replace("'null'", "null");
                                    }
                                    values.AppendFormat("{0},", lValue);
                                }
                                // The statement targets the temp table named after the DataTable,
                                // with the trailing comma trimmed from both lists. For example, a
                                // row of table T with columns A and B gives INSERT INTO #T
                                // ([A],[B]) values (...).
                                string sqlScript = String.Format("INSERT INTO #{0} ({1}) values ({2})",
                                                                table.TableName,
                                                                columns.ToString().TrimEnd(','),
                                                                values.ToString().TrimEnd(','));

                                sqlScripts.Add(sqlScript);
                            }
                        }
                    }
                }
                return sqlScripts;
            }
        }
        public string Guid { get; set; }
    }
}
