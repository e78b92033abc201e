/*
 * Persists one user's automatic-update options and exposes them as typed properties for editing in
 * a property grid. Each property reads and writes the ApplicationSettingsBase indexer under a
 * string key equal to its own name. The attached provider loads those values on first access and
 * writes them when Save is called on the instance. When no stored value exists, the
 * DefaultSettingValue strings are converted to the property type. The ComponentModel attributes
 * decide the caption, help text, group and visibility shown in the grid.
 */
using System.Configuration;
using Allabex.ApplicationUpdate;

namespace Allabex.DwhCore.Configuration
{
    /// <summary>
    /// Loading and saving go through the custom KSCoreLocalFileSettingsProvider, not the standard
    /// local file provider that UserUISettings uses. SettingsInfo gives the class a display name
    /// through SettingsInfoAttribute.DisplayName.
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(Allabex.DwhCore.Configuration.KSLocalSettingsProvider.KSCoreLocalFileSettingsProvider))]
    [SettingsInfo("Настройки сервиса обновления")]
    public class UpdaterSettings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Master switch for automatic updating, default true, shown and parsed in the grid through
        /// BoolTypeConverter. User scope makes it writable at run time, unlike application-scoped
        /// settings, which are read-only.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Включить авотматическое обновление")]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        [global::System.ComponentModel.TypeConverter(typeof(BoolTypeConverter))]
        [global::System.ComponentModel.DisplayName("Включить авотматическое обновление")]
        [global::System.ComponentModel.Category("Настройки обновления")]
        [global::System.ComponentModel.Browsable(true)]
        public bool EnableAutoUpdate
        {
            get
            {
                // The key string must match a property defined in this class; a mismatched key
                // makes the indexer throw SettingsPropertyNotFoundException.
                return ((bool)(this["EnableAutoUpdate"]));
            }
            set
            {
                this["EnableAutoUpdate"] = value;
            }
        }

        /// <summary>
        /// The default DbServer is parsed into UpdateSourceType when nothing is stored, so it must
        /// stay a valid member name of that enum.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Источник обновления")]
        [global::System.Configuration.DefaultSettingValueAttribute("DbServer")]
        [global::System.ComponentModel.TypeConverter(typeof(UpdateSourceType))]
        [global::System.ComponentModel.DisplayName("Выбрать источник обновления")]
        [global::System.ComponentModel.Category("Настройки обновления")]
        [global::System.ComponentModel.Browsable(true)]
        public UpdateSourceType UpdDataSource
        {
            get
            {
                return ((UpdateSourceType)(this["UpdDataSource"]));
            }
            set
            {
                this["UpdDataSource"] = value;
            }
        }

        /// <summary>
        /// This is the only property here without a DefaultSettingValue, so it starts with no
        /// preset folder. Until the user saves one, the getter can return null, and callers have to
        /// allow for that.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Каталог с файлами обновления")]
        [global::System.ComponentModel.DisplayName("Каталог с файлами обновления")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.Category("Настройки обновления")]
        public string UpdFileCatalog
        {
            get
            {
                return ((string)(this["UpdFileCatalog"]));
            }
            set
            {
                this["UpdFileCatalog"] = value;
            }
        }

        /// <summary>
        /// The address is kept as plain text and nothing checks its format on set; the default
        /// points at the local machine.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/UpdateService/")]
        [global::System.ComponentModel.Description("Адрес сервиса обновлений")]
        [global::System.ComponentModel.DisplayName("Адрес сервиса обновлений")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.Category("Настройки обновления")]
        public string UpdServiceUrl
        {
            get
            {
                return ((string)(this["UpdServiceUrl"]));
            }
            set
            {
                this["UpdServiceUrl"] = value;
            }
        }

        /// <summary>
        /// The port is held as an integer separate from the address, default 80, and the setter
        /// accepts any int.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        [global::System.ComponentModel.Description("Порт сервиса обновлений")]
        [global::System.ComponentModel.DisplayName("Порт сервиса обновлений")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.Category("Настройки обновления")]
        public int UpdServicePort
        {
            get
            {
                return ((int)(this["UpdServicePort"]));
            }
            set
            {
                this["UpdServicePort"] = value;
            }
        }

        /// <summary>
        /// Default 300; the setter accepts any int, including zero or negative values, so range
        /// checks belong to the code that reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        [global::System.ComponentModel.Description("Таймаут сервиса обновлений")]
        [global::System.ComponentModel.DisplayName("Таймаут сервиса обновлений")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.Category("Настройки обновления")]
        public int UpdServiceTimeout
        {
            get
            {
                return ((int)(this["UpdServiceTimeout"]));
            }
            set
            {
                this["UpdServiceTimeout"] = value;
            }
        }

        /// <summary>
        /// The default OnStartup must parse as a member of UpdateMode2, otherwise loading the
        /// default fails.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Режим автоматического обновления")]
        [global::System.ComponentModel.TypeConverter(typeof(UpdateMode2))]
        [global::System.Configuration.DefaultSettingValueAttribute("OnStartup")]
        [global::System.ComponentModel.DisplayName("Режим автоматического обновления")]
        [global::System.ComponentModel.Category("Настройки обновления")]
        [global::System.ComponentModel.Browsable(true)]
        public UpdateMode2 UpdServiceMode
        {
            get
            {
                return ((UpdateMode2)(this["UpdServiceMode"]));
            }
            set
            {
                this["UpdServiceMode"] = value;
            }
        }

        /// <summary>
        /// The time is kept as a string in hh:mm:ss form, default midnight. Because it is not a
        /// TimeSpan, nothing validates the text when it is set, so readers must parse it and handle
        /// bad input themselves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Время обновления")]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:00")]
        [global::System.ComponentModel.DisplayName("Время обновления")]
        [global::System.ComponentModel.Browsable(true)]
        [global::System.ComponentModel.Category("Настройки обновления")]
        public string UpdServiceTime
        {
            get
            {
                return ((string)(this["UpdServiceTime"]));
            }
            set
            {
                this["UpdServiceTime"] = value;
            }
        }

        /// <summary>
        /// When true, which is the default, the user is asked before an update is downloaded.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Description("Уведомлять пользователя перед загрузкой обновления")]
        [global::System.ComponentModel.TypeConverter(typeof(BoolTypeConverter))]
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        [global::System.ComponentModel.DisplayName("Уведомлять пользователя перед загрузкой обновления")]
        [global::System.ComponentModel.Category("Настройки обновления")]
        [global::System.ComponentModel.Browsable(true)]
        public bool UpdNotification
        {
            get
            {
                return ((bool)(this["UpdNotification"]));
            }
            set
            {
                this["UpdNotification"] = value;
            }
        }

        /// <summary>
        /// Chooses streamed downloading of the update, default true, edited in the grid through
        /// BoolTypeConverter.
        /// </summary>
        [global::System.Configuration.DefaultSettingValueAttribute("true")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.ComponentModel.Category("Настройки обновления")]
        [global::System.ComponentModel.DisplayName("Потоковая загрузка обновления")]
        [global::System.ComponentModel.Description("Потоковая загрузка обновления")]
        [global::System.ComponentModel.TypeConverter(typeof(BoolTypeConverter))]
        [global::System.ComponentModel.Browsable(true)]
        public bool UpdStreamLoading
        {
            get
            {
                return ((bool)(this["UpdStreamLoading"]));
            }
            set
            {
                this["UpdStreamLoading"] = value;
            }
        }
    }
}
