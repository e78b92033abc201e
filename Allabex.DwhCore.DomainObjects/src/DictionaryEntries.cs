/*
 * Wraps a table of dictionary entries. Count reads its row count, so Entries must be assigned
 * first.
 */
using System;
using System.Data;

namespace Allabex.DwhCore.DomainObjects {
    [Serializable]
    public class DictionaryEntries {
        private DataTable m_dictionaryEntries;

        public DataTable Entries {
            get { return m_dictionaryEntries; }
            set { m_dictionaryEntries = value; }
        }

        public int Count {
            get { return m_dictionaryEntries.Rows.Count; }
        }

    }
}
