/*
 * Presents a document list as an IListController by combining a list controller, a schema
 * controller and an optional toolbar controller, each assigned separately. The list controller
 * supplies the documents table and its count, and the schema supplies the column captions.
 * BuildDataModel loads the list, then the schema, then relabels the list columns, and only then
 * builds the toolbar if one is assigned.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
    using System;
    using Allabex.DwhCore.DomainObjects;
    using System.Data;

    public class DocumentListController : IListController
    {
        private ListController m_listController;
        private SchemaController m_schemaController;
		private ToolbarController m_toolbarController;
        
        public ListController ListController
        {
            get { return m_listController; }
            set { m_listController = value; }
        }

        public SchemaController SchemaController
        {
            get { return m_schemaController; }
            set { m_schemaController = value; }
        }

        /// <summary>
        /// Throws when no list controller is assigned; Entries and Count both go through here, so
        /// they fail the same way.
        /// </summary>
        public DocumentList DocumentList
        {
            get
            {
                if (m_listController == null)
                {
					throw new Exception("Невозможно получить список документов, контроллер списка не инициализирован.");
                }
                return m_listController.DocumentList;
            }
        }

        /// <summary>
        /// Throws rather than returning null when the schema controller is missing, and Schema
        /// inherits that behaviour.
        /// </summary>
        public DocumentSchema DocumentSchema
        {
            get
            {
                if (m_schemaController == null)
                {
					throw new Exception("Невозможно получить схему документа, контроллер схемы не инициализирован.");
                }
                return m_schemaController.DocumentSchema;
            }
        }

        public ToolbarController ToolbarController
        {
            get
            {
                return m_toolbarController;
            }
            set
            {
                m_toolbarController = value;
            }
        }

        #region IListController Members

        public DocumentSchema Schema
        {
            get
            {
                return DocumentSchema;
            }
        }

        public DataTable Entries
        {
            get
            {
                return DocumentList.Documents;
            }
        }

        public int Count
        {
            get
            {
                return DocumentList.Count;
            }
        }

        /// <summary>
        /// Only this member needs the toolbar controller; BuildDataModel works without it.
        /// </summary>
        public ITreeStruct<ILeaf> Toolbar
        {
            get
            {
                if (m_toolbarController == null)
                {
					throw new Exception("Невозможно получить панель инструментов, контроллер панели инструментов не инициализирован.");
                }
                return m_toolbarController.Toolbar;
            }
        }

        /// <summary>
        /// The schema is built after the list and before the captions, since the captions read
        /// DocumentSchema.ListColumnNames. A missing schema controller is detected only after the
        /// list has been loaded.
        /// </summary>
        public void BuildDataModel()
        {
            if (m_listController == null)
            {
                throw new Exception("Контроллер списка документов не инициализирован.");
            }
			m_listController.BuildDataModel();

			if (m_schemaController == null)
            {
                throw new Exception("Контроллер схемы документа не инициализирован.");
            }
            m_schemaController.BuildDataModel();

			// A column named in ListColumnNames takes the schema caption, and every other column
			// gets "MARKED_FOR_DELETION".
			foreach (DataColumn column in DocumentList.Documents.Columns)
            {
                if (DocumentSchema.ListColumnNames.ContainsKey(column.ColumnName))
                    column.Caption = DocumentSchema.ListColumnNames[column.ColumnName];
                else
                    column.Caption = "MARKED_FOR_DELETION";
            }

            // The toolbar is optional, so an unset toolbar controller is simply skipped.
            if (m_toolbarController != null)
            {
            	m_toolbarController.BuildDataModel();
            }
        }
        #endregion
    }
}
