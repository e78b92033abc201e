/*
 * Turns a schema table, with one row per column giving ColumnName, ProviderType, ColumnSize,
 * NumericPrecision and NumericScale, into a map from lower-cased column name to SQL type text. The
 * map ignores case. From it, the class builds a CREATE TABLE script for a temporary table.
 * TableSchemaCollection builds one of these per table of a DataSet.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;


namespace Allabex.DwhCore.DomainObjects
{
    [Serializable]
    public class TableSchema
    {
        private readonly Dictionary<String, String> m_columnTypes = new Dictionary<String, String>(StringComparer.InvariantCultureIgnoreCase);
        private String m_tableName;


        public TableSchema(DataTable schemaTable)
        {
            if (schemaTable == null)
            {
                throw new NullReferenceException("Не инициализирована таблица схема schemaTable");
            }

            m_tableName = schemaTable.TableName;

            foreach (DataRow row in schemaTable.Rows)
            {
                // Names are lower-cased and the map ignores case, so two columns that differ only
                // in case make Add throw ArgumentException.
                String columnName = row["ColumnName"].ToString().ToLower();
                SqlDbType providerType = (SqlDbType)row["ProviderType"];
                // ColumnSize must be a boxed int, and for Decimal the precision and scale must be
                // boxed shorts, or the unboxing cast throws InvalidCastException.
                int columnSize = (int)row["ColumnSize"];

                if (providerType == SqlDbType.VarChar || providerType == SqlDbType.VarBinary || providerType == SqlDbType.Char
                    || providerType == SqlDbType.NVarChar || providerType == SqlDbType.NChar || providerType == SqlDbType.Binary)
                {
                    // Sizes above 8000 become MAX. Example: VarChar with size 50 gives
                    // VarChar(50), and with size 8001 or more it gives VarChar(MAX).
                    if (columnSize > 8000)
                    {
                        m_columnTypes.Add(columnName, String.Format("{0}({1})", providerType, "MAX"));
                    }
                    else
                    {
                        m_columnTypes.Add(columnName, String.Format("{0}({1})", providerType, columnSize));
                    }
                }
                else if (providerType == SqlDbType.Decimal)
                {
                    int numericPrecision = (short)row["NumericPrecision"];
                    int numericScale = (short)row["NumericScale"];

                    // Example: precision 18 and scale 2 give Decimal(18,2).
                    m_columnTypes.Add(columnName, String.Format("{0}({1},{2})", providerType, numericPrecision, numericScale));
                }
                else
                {
                    // Other types use the bare enum name, such as Int or DateTime.
                    m_columnTypes.Add(columnName, providerType.ToString());
                }
            }
        }

        public Dictionary<String, String> ColumnTypes
        {
            get { return m_columnTypes; }
        }

        public String TableName
        {
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        /// <summary>
        /// The lookup ignores case; an unknown name throws KeyNotFoundException, so call Contains
        /// first when unsure.
        /// </summary>
        public String this[String columnName]
        {
            get { return m_columnTypes[columnName]; }
        }

        public String SqlScriptCreate
        {
            get
            {
                StringBuilder sqlBuilder = new StringBuilder();
                
                // The # prefix makes this a temporary table name. Example: table t with columns id
                // Int and name NVarChar(50) gives CREATE TABLE #t ([id] Int,[name] NVarChar(50)).
                // With no columns, the result is CREATE TABLE #t ().
                sqlBuilder.AppendFormat("CREATE TABLE #{0} (", TableName);
                foreach (String columnName in m_columnTypes.Keys)
                {
                    String columnType = m_columnTypes[columnName];
                    sqlBuilder.AppendFormat("[{0}] {1},", columnName, columnType);
                }
                
                return String.Format("{0})", sqlBuilder.ToString().TrimEnd(new char[] { ',' }));
            }
        }

        public Boolean Contains(String columnName)
        {
            return m_columnTypes.ContainsKey(columnName);
        }
    }
}
