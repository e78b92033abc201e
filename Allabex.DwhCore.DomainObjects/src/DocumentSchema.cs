/*
 * Describes a document type through an object code fixed at construction, a title, a close code, a
 * raw DataSet, table schemas, a data descriptor and list grid settings. It also holds three lookup
 * collections: control schemas, control coordinates and list column names. These collections are
 * created once and exposed only through getters, so callers fill and read them in place rather
 * than replacing them. Lookups in all three ignore the case of the key.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;

namespace Allabex.DwhCore.DomainObjects
{
    /// <summary>
    /// Схема документа
    /// </summary>
    [System.Serializable()]
    public class DocumentSchema
    {
        private System.Data.DataSet m_raw;
        private DataDescriptor m_dataDescriptor;
        private GridSettings m_listGridSettings;

        public DocumentSchema(string objectCode)
        {
            m_objectCode = objectCode;
        }

        /// <summary>
        /// Keys are compared with invariant-culture case-insensitivity, so "Name" and "NAME"
        /// address the same entry, and adding both throws.
        /// </summary>
        readonly Dictionary<string, DataCoordinates> m_controlCoordinates =
            new Dictionary<string, DataCoordinates>(System.StringComparer.InvariantCultureIgnoreCase);
        readonly Dictionary<string, ControlSchema> m_controlSchemas =
            new Dictionary<string, ControlSchema>(System.StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// StringDictionary stores its keys lower-cased, so list column lookups are
        /// case-insensitive as well.
        /// </summary>
        readonly StringDictionary m_listColumnNames = new StringDictionary();
        /// <summary>
        /// This is set only by the constructor, and ObjectCode has no setter.
        /// </summary>
        readonly string m_objectCode;
        private string m_closeCode;
        private TableSchemaCollection m_tableSchemaCollection;

        private string m_title;

        /// <summary>
        /// Схема таблицы документа
        /// </summary>
        public TableSchemaCollection TableSchemaCollection
        {
            get { return m_tableSchemaCollection; }
            set { m_tableSchemaCollection = value; }
        }

        public System.Data.DataSet Raw
        {
            get { return m_raw; }
            set { m_raw = value; }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string ObjectCode
        {
            get { return m_objectCode; }
        }

        /// <summary>
        /// Коллекция соответствия имени в скрипте и заголовку колонок в таблице списка
        /// </summary>
        public StringDictionary ListColumnNames
        {
            get { return m_listColumnNames; }
        }

        /// <summary>
        /// Коллекция схем контролов
        /// </summary>
        public Dictionary<string, ControlSchema> ControlSchemas
        {
            get { return m_controlSchemas; }
        }

        /// <summary>
        /// Коллекция координат данных
        /// </summary>
        public Dictionary<string, DataCoordinates> ControlCoordinates
        {
            get { return m_controlCoordinates; }
        }

        /// <summary>
        /// Функция закрытия формы документа
        /// </summary>
		public string CloseCode
		{
			get { return m_closeCode; }
			set { m_closeCode = value; }
        }

        public DataDescriptor DataDescriptor
        {
            get { return m_dataDescriptor; }
            set { m_dataDescriptor = value; }
        }

        public GridSettings ListGridSettings
        {
            get { return m_listGridSettings; }
            set { m_listGridSettings = value; }
        }
    }
}
