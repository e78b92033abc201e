/*
 * Describes one control of a document form and how it binds to data: the table and column it
 * shows, the key column, the dictionary it draws from, display attributes, grid column type and
 * whether it may be empty. It keeps a reference to its DocumentSchema. It also owns two maps of
 * dictionary fields that are created with the object and exposed without setters, so callers fill
 * them in place rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Allabex.DwhCore.DomainObjects {
    [Serializable]
    public class ControlSchema {
        private StringDictionary m_attributes;
        private String m_columnName;
        private String m_dictionaryCode;
        private DocumentSchema m_documentSchema;
        private String m_keyColumnName;
        private StringDictionary m_labelAttributes;
        private String m_objectCode;
        private String m_tableName;
        private String m_title;
        private ControlType m_type;
        private GridColumnType m_gridColumnType;

        /// <summary>
        /// Keys compare without regard to case under the invariant culture, so "Code" and "CODE"
        /// name the same entry.
        /// </summary>
        private readonly Dictionary<string, string> m_ControlsToDictionaryFieldsMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, string> ControlsToDictionaryFieldsMap {
            get {
                return m_ControlsToDictionaryFieldsMap;
            }
        }

        public String ObjectCode {
            get { return m_objectCode; }
            set { m_objectCode = value; }
        }

        /// <summary>
        /// Unlike the map above, keys here compare case-sensitively. Each key holds a list, so one
        /// field can point to several table and column places.
        /// </summary>
        private readonly Dictionary<String, List<DataCoordinates>> m_dictionaryFieldsMap = new Dictionary<String, List<DataCoordinates>>();

        public Dictionary<String, List<DataCoordinates>> DictionaryFieldsMap {
            get { return m_dictionaryFieldsMap; }
        }

        public ControlType Type {
            get { return m_type; }
            set { m_type = value; }
        }

        public String Title {
            get { return m_title; }
            set { m_title = value; }
        }

        public String TableName {
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        public String ColumnName {
            get { return m_columnName; }
            set { m_columnName = value; }
        }

        /// <summary>
        /// True for both null and empty, so callers need not tell an unset column from a blank one.
        /// </summary>
        public bool ColumnNameEmpty {
            get { return String.IsNullOrEmpty(m_columnName); }
        }

        public String KeyColumnName {
            get { return m_keyColumnName; }
            set { m_keyColumnName = value; }
        }

        public bool KeyColumnNameEmpty {
            get { return String.IsNullOrEmpty(m_keyColumnName); }
        }

        /// <summary>
        /// Null until assigned. StringDictionary stores keys lowercased, so lookups in it ignore
        /// case.
        /// </summary>
        public StringDictionary Attributes {
            get { return m_attributes; }
            set { m_attributes = value; }
        }

        public StringDictionary LabelAttributes {
            get { return m_labelAttributes; }
            set { m_labelAttributes = value; }
        }

        public string DictionaryCode {
            get { return m_dictionaryCode; }
            set { m_dictionaryCode = value; }
        }

        public DocumentSchema DocumentSchema {
            get { return m_documentSchema; }
            set { m_documentSchema = value; }
        }

        public GridColumnType GridColumnType {
            get { return m_gridColumnType; }
            set { m_gridColumnType = value; }
        }

        public bool AllowEmpty {
            get;
            set;
        }
    }
}
