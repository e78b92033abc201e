/*
 * Builds a TableSchema for each table of a DataSet, keyed by table name without regard to case. It
 * joins their CREATE TABLE scripts, one per line, into a single script.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;

namespace Allabex.DwhCore.DomainObjects
{
    [Serializable]
    public class TableSchemaCollection
    {
        private readonly Dictionary<String, TableSchema> m_tableSchemas = new Dictionary<String, TableSchema>(StringComparer.InvariantCultureIgnoreCase);

        
        public TableSchemaCollection(DataSet schemaDataSet)
        {
            if (schemaDataSet == null)
            {
                throw new NullReferenceException();
            }

            foreach (DataTable dataTable in schemaDataSet.Tables)
            {
                TableSchema schema = new TableSchema(dataTable);

                // The key is the table name at construction. Two tables whose names differ only in
                // case make Add throw ArgumentException. A later change to TableSchema.TableName
                // does not change the key.
                m_tableSchemas.Add(dataTable.TableName, schema);
            }
        }

        public int Count
        {
            get { return m_tableSchemas.Count; }
        }

        public TableSchema this[String tableName]
        {
            // An unknown name throws KeyNotFoundException; use Contains first when unsure.
            get { return m_tableSchemas[tableName]; }
        }

        public String SqlScriptCreate
        {
            get
            {
                StringBuilder scriptBuilder = new StringBuilder();
                foreach (KeyValuePair<String, TableSchema> keyValuePair in m_tableSchemas)
                {
                    scriptBuilder.AppendLine(keyValuePair.Value.SqlScriptCreate);
                }

                return scriptBuilder.ToString();
            }
        }

        public Boolean Contains(String tableName)
        {
            return m_tableSchemas.ContainsKey(tableName);
        }
    }
}
