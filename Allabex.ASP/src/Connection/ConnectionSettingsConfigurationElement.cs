/*
 * Describes the connection settings element. It registers a timeout, a proxy flag and a nested
 * proxy element on top of the inherited properties, and exposes them as typed properties annotated
 * for a property grid. Copy builds a fresh element, whose constructor registers all properties,
 * and hands it to CopyTo. CopyTo then fills in the inherited values, the two scalars and finally
 * the nested proxy element, in that order.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using Allabex.ASP.Core.Configuration;

namespace Allabex.ASP.Connection
{
    /// <summary>
    /// Connection settings: the base address and credentials plus the request timeout and the
    /// proxy to use.
    /// </summary>
    [TypeConverter(typeof(PropertySorter))]
    public class ConnectionSettingsConfigurationElement : BaseConnectionSettingsConfigurationElement, IConfigurationElement, ICloneable
    {
        public ConnectionSettingsConfigurationElement()
            : base()
        {
            Init(); // Mono reads the element's properties before it calls Init, and never calls it for an element made in code
        }


        /// <summary>
        /// base.Init runs first, so the inherited properties are registered alongside the three
        /// added here.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            // When the file sets no timeout, the value reads as ConnectionParams.DEFAULT_TIMEOUT.
            this.Properties.Add(new ConfigurationProperty("Timeout", typeof(int), ConnectionParams.DEFAULT_TIMEOUT,
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));
            // Stored as a nullable bool with default false; the UseProxy getter still maps a null
            // stored value to false.
            this.Properties.Add(new ConfigurationProperty("UseProxy", typeof(System.Nullable<bool>), false,
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));
            // The nested proxy element has no default value; its own constructor starts login and
            // password as empty strings.
            this.Properties.Add(new ConfigurationProperty("Proxy", typeof(ProxyConnectionSettingsConfigurationElement), null,
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));
        }

        /// <summary>
        /// Время ожидания для запросов (в секундах)
        /// </summary>
        [Description("Время ожидания ответа на запрос (в секундах).")]
        [PropertyOrder(40)]
        [Browsable(true)]
        [DisplayName("Время ожидания")]
        public int Timeout
        {
            // Unboxes the value of the property registered as int.
            get { return (int)this["Timeout"]; }
            set { this["Timeout"] = value; }
        }

        /// <summary>
        /// Флаг использования прокси-сервера для запросов
        /// </summary>
        [Description("Выполнять запросы через прокси-сервер.")]
        [PropertyOrder(50)]
        [TypeConverter(typeof(BooleanYesNoTypeConverter))]
        [Browsable(true)]
        [DisplayName("Использовать прокси-сервер")]
        public bool UseProxy
        {
            get
            {
                // A null stored value reads as false. A boxed Nullable<bool> that holds a value
                // unboxes straight to bool, so the cast below works for both true and false.
                if (this["UseProxy"] == null)
                    return false;
                return (bool)this["UseProxy"];
            }
            set { this["UseProxy"] = value; }
        }

        /// <summary>
        /// Настройки прокси-сервера
        /// </summary>
        [Description("Настройки прокси-сервера.")]
        [PropertyOrder(60)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Browsable(true)]
        [DisplayName("Прокси-сервер")]
        public ProxyConnectionSettingsConfigurationElement Proxy
        {
            get { return (ProxyConnectionSettingsConfigurationElement)this["Proxy"]; }
            set { this["Proxy"] = value; }
        }

        /// <summary>
        /// Полное копирование настроек соединения
        /// </summary>
        public override void CopyTo(ConfigurationElementBase settings) //IConfigurationElement
        {
            try
            {
                // A null argument also fails this test and ends in the ArgumentException below.
                if (settings is ConnectionSettingsConfigurationElement)
                {
                    ConnectionSettingsConfigurationElement set = settings as ConnectionSettingsConfigurationElement;
                    // Inherited properties are copied first, then the ones this class adds.
                    base.CopyTo(set);
                    set.Timeout = Timeout;
                    set.UseProxy = UseProxy;
                    // The proxy settings are copied member by member into the target's own Proxy
                    // element, rather than by assigning this element's Proxy reference to the
                    // target.
                    Proxy.CopyTo(set.Proxy);
                }
                else
                {
                    throw new ArgumentException("Параметр должен иметь тип 'ConnectionSettingsConfigurationElement'.",
                                                "settings");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the wrong-type ArgumentException above, reaches the
                // caller wrapped in a plain Exception with the original as InnerException.
                throw new Exception("Ошибка при копировании настроек соединения.", ex);
            }
        }

        /// <summary>
        /// Полное копирование
        /// </summary>
        public override ConfigurationElementBase Copy() //IConfigurationElement
        {
            // The constructor calls Init, so the new element has every property registered before
            // CopyTo writes to it.
            ConnectionSettingsConfigurationElement newSettings = new ConnectionSettingsConfigurationElement();
            CopyTo(newSettings);
            return newSettings;
        }
    }
}
