/*
 * Immutable pair of a table name and a column name, set once in the constructor and used as the
 * list items of ControlSchema.DictionaryFieldsMap.
 */
using System;

namespace Allabex.DwhCore.DomainObjects {
    [Serializable]
    public class DataCoordinates {
        private readonly string m_tableName;
        public string TableName {
            get { return m_tableName; }
        }

        private readonly string m_columnName;
        public string ColumnName {
            get { return m_columnName; }
        }
        
        public DataCoordinates(string tableName, string columnName) {
            m_tableName = tableName;
            m_columnName = columnName;
        }
    }
}
