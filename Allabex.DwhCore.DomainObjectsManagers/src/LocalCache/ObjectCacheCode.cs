using Allabex.DwhCore.DomainObjects;

namespace Allabex.DwhCore.DomainObjectsManagers.LocalCache
{
    /// <summary>
    /// Коды объектов
    /// </summary>
    public class ObjectCacheCode
    {
        #region Constants
        /// <summary>
        /// Технологический код объекта, который используется, когда контекст открывается без объекта
        /// </summary>
        public const string FAKE_ID = "FAKE_ID";

        /// <summary>
        /// Код объекта схемы
        /// </summary>
        public const string SCHEMA = "SCHEMA_{0}";

        /// <summary>
        /// Бизнес-период
        /// </summary>
        public const string BUSINESS_PERIOD = "BUSINESS_PERIOD";

        /// <summary>
        /// Код объекта панели инструментов на вкладке списка
        /// </summary>
        public const string TOOLBAR_LIST = "TOOLBAR_LIST_{0}";

        /// <summary>
        /// Код объекта панели инструментов на вкладке редактирования
        /// </summary>
        public const string TOOLBAR_EDIT = "TOOLBAR_EDIT_{0}";

        /// <summary>
        /// Код объекта списка
        /// </summary>
        public const string DOCUMENT_LIST = "DOCUMENT_LIST_{0}";

        /// <summary>
        /// Код объекта документа на вкладке редактирования
        /// </summary>
        public const string DOCUMENT_EDIT = "DOCUMENT_EDIT_{0}_{1}";

        /// <summary>
        /// Код объекта нового документа на вкладке редактирования
        /// </summary>
        public const string DOCUMENT_TEMPLATE = "DOCUMENT_TEMPLATE_{0}";

        /// <summary>
        /// Код объекта дерева навигатора
        /// </summary>
        public const string NAVIGATOR_DATA = "NAVIGATOR_DATA";

        /// <summary>
        /// Код объекта списка роздания
        /// </summary>
        public const string DICTIONARY_LIST = "DICTIONARY_LIST_{0}";

        /// <summary>
        /// Код объекта списка настроек таблиц
        /// </summary>
        public const string GRID_SETTINGS = "GRID_SETTINGS_LIST_{0}";

        /// <summary>
        /// Код объекта, открытого для редактирования настроек табличной формы
        /// </summary>
        public const string GRID_SETTINGS_EDIT = "GRID_SETTINGS_EDIT_{0}";

        /// <summary>
        /// Код объекта главного меню
        /// </summary>
        public const string MAIN_MENU = "MAIN_MENU";

        /// <summary>
        /// Код объекта контекстного меню
        /// </summary>
        public const string NAVIGATOR_CONTEXT_MENU = "navigator_context_menu_{0}_{1}";

        /// <summary>
        /// Код объекта класса конфигурации
        /// </summary>
        public const string PROJECT_CLASS = "PROJECT_CLASS";
        #endregion
    }
}
