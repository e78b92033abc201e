/*
 * Wraps a DataTable of documents with a row count and a Guid. Count reads the table's rows, so
 * Documents must be set before Count is used.
 */
using System;
using System.Data;

namespace Allabex.DwhCore.DomainObjects
{
    [Serializable]
    public class DocumentList
    {
        public DocumentList()
        {
        }

        private DataTable m_documents;

        /// <summary>
        /// Список документов
        /// </summary>
        public DataTable Documents
        {
            get { return m_documents; }
            set { m_documents = value; }
        }

        /// <summary>
        /// Кол-во строк в списке
        /// </summary>
        public int Count
        {
            get { return m_documents.Rows.Count; }
        }
        public String Guid { get; set; }

    }
}
