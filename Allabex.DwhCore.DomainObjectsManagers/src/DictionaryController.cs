/*
 * Presents a dictionary as a list for IListController by combining three separately assigned
 * controllers. The entries controller supplies the data table and count, the schema controller
 * supplies column names, and the toolbar controller supplies the toolbar tree. BuildDataModel has
 * to run before the list data is used: it loads the entries, then the schema, then relabels each
 * entry column from the schema. Reading data while the entries or schema controller is unset
 * throws, while the toolbar controller may stay null unless Toolbar is read.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
    using System;
    using Allabex.DwhCore.DomainObjects;
    using System.Data;

    public class DictionaryController : IListController
    {
        private EntriesController m_entriesController;
        private SchemaController m_schemaController;
        private ToolbarController m_toolbarController;

        public SchemaController SchemaController
        {
            get { return m_schemaController; }
            set { m_schemaController = value; }
        }

        public ToolbarController ToolbarController
        {
            get { return m_toolbarController; }
            set { m_toolbarController = value; }
        }

        public EntriesController EntriesController
        {
            get { return m_entriesController; }
            set { m_entriesController = value; }
        }

        /// <summary>
        /// Throws when no entries controller is assigned instead of returning null, so Entries and
        /// Count fail the same way.
        /// </summary>
        public DictionaryEntries Dictionary
        {
            get
            {
				if (m_entriesController == null)
                {
                    throw new Exception("Ошибка получения записей справочника, не инициализирован контроллер записей справочника.");
                }
                return m_entriesController.Entries;
            }
        }

        public DocumentSchema DictionarySchema
        {
            get
            {
                if (m_schemaController == null)
                {
					throw new Exception("Ошибка получения схемы справочника, не инициализирован контроллер справочника.");
                }
                return m_schemaController.DocumentSchema;
            }
        }

        public ITreeStruct<ILeaf> Toolbar
        {
            get
            {
                if (m_toolbarController == null)
                {
					throw new Exception("Ошибка получения панели инструментов, не инициализирован контроллер панели инструментов.");
                }
                return m_toolbarController.Toolbar;
            }
        }

        #region IListController Members

        /// <summary>
        /// The IListController members delegate to the dictionary-specific properties and inherit
        /// their null checks.
        /// </summary>
        public DocumentSchema Schema
        {
            get
            {
                return DictionarySchema;
            }
        }

        public DataTable Entries
        {
            get
            {
                return Dictionary.Entries;
            }
        }

        public int Count
        {
            get
            {
                return Dictionary.Count;
            }
        }

        /// <summary>
        /// The schema has to be built before captions are assigned, because captions come from
        /// DictionarySchema.ListColumnNames. If the schema controller is missing, the exception
        /// comes only after the entries have already been built.
        /// </summary>
        public void BuildDataModel()
        {
            if (m_entriesController == null)
            {
                throw new Exception("Контроллер для работы со справочником не инициализирован.");
            }
            m_entriesController.BuildDataModel();

            if (m_schemaController == null)
            {
                throw new Exception("Контроллер для получения схемы справочника не инициализирован.");
            }
            m_schemaController.BuildDataModel();

            // A column whose name is in ListColumnNames gets the schema caption, and any other
            // column gets "MARKED_FOR_DELETION". For example, with schema names ID and NAME and
            // table columns ID, NAME and ROWVER, only ROWVER is marked.
            foreach (DataColumn column in this.EntriesController.Entries.Entries.Columns)
            {
                if (DictionarySchema.ListColumnNames.ContainsKey(column.ColumnName))
                    column.Caption = DictionarySchema.ListColumnNames[column.ColumnName];
                else
                    column.Caption = "MARKED_FOR_DELETION";
            }

			// The toolbar is optional here, unlike the entries and the schema.
			if (m_toolbarController != null)
            {
            	m_toolbarController.BuildDataModel();
            }
        }

        #endregion
    }
}
