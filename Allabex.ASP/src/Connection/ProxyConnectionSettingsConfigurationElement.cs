/*
 * Holds proxy connection settings as a configuration element. On top of the address, login and
 * password that the base registers, Init adds two nullable boolean flags and starts Login and
 * Password as empty strings. The flags are read from and written to the element's property bag,
 * and an unset value reads as false. Clone calls Copy, which builds a fresh element and fills it
 * through CopyTo, so every copy goes through CopyTo: the base fields first, then the two flags.
 * Equals compares the same five values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using Allabex.ASP.Core.Configuration;

namespace Allabex.ASP.Connection
{
    [TypeConverter(typeof(PropertySorter))]
    public class ProxyConnectionSettingsConfigurationElement : BaseConnectionSettingsConfigurationElement, IConfigurationElement, ICloneable
    {
        public ProxyConnectionSettingsConfigurationElement()
            : base()
        {
            Init(); // Mono reads the element's properties before it calls Init, and never calls it for an element made in code
        }


        /// <summary>
        /// Runs the base Init first, so Address, Login and Password are registered before this adds
        /// the two flags and assigns to Login and Password. The indexer needs a property to be
        /// registered before it can be set.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            // Both flags are stored as Nullable<bool> with a default of false. The getters still
            // guard against a null value and turn it into false.
            this.Properties.Add(new ConfigurationProperty("UseDefaultWebProxy", typeof(System.Nullable<bool>), false,
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));
            this.Properties.Add(new ConfigurationProperty("BypassProxyOnLocal", typeof(System.Nullable<bool>), false,
                                                          null,
                                                          null,
                                                          ConfigurationPropertyOptions.None));

            // The base registers Login and Password with a null default. Here they start as empty
            // strings, so a fresh proxy element reads "" rather than null from those getters.
            this.Login = "";
            this.Password = "";
        }



        /// <summary>
        /// Параметр определяет параметры прокси
        /// берутся из инициализированного браузера ОС.
        /// </summary>
        [Description("Настройки прокси-сервера берутся из настроек браузера ОС (Internet Explorer).")]
        [PropertyOrder(10)]
        [TypeConverter(typeof(BooleanYesNoTypeConverter))]
        [Browsable(true)]
        [DisplayName("Использовать системные настройки для прокси-сервера")]
        public bool UseDefaultWebProxy
        {
            get
            {
                // An unset or null value reads as false, so the getter never casts null to bool.
                if (this["UseDefaultWebProxy"] == null)
                    return false;
                return (bool)this["UseDefaultWebProxy"];
            }
            set
            {
                this["UseDefaultWebProxy"] = value;
            }
        }

        /// <summary>
        /// ByPass
        /// </summary>
        [TypeConverter(typeof(BooleanYesNoTypeConverter))]
        [Browsable(true)]
        [DisplayName("Соединение напрямую, не используя прокси-сервер")]
        [Description("Осуществлять для локальных адресов соединение напрямую, не используя прокси-сервер.")]
        [PropertyOrder(20)]
        public bool BypassProxyOnLocal
        {
            get
            {
                if (this["BypassProxyOnLocal"] == null)
                    return false;
                return (bool)this["BypassProxyOnLocal"];
            }
            set
            {
                this["BypassProxyOnLocal"] = value;
            }
        }

        /// <summary>
        /// Полное копирование настроек соединения
        /// </summary>
        public override void CopyTo(ConfigurationElementBase settings) //IConfigurationElement
        {
            try
            {
                if (settings == null)
                    settings = new ProxyConnectionSettingsConfigurationElement();

                if (settings is ProxyConnectionSettingsConfigurationElement)
                {
                    ProxyConnectionSettingsConfigurationElement set = settings as ProxyConnectionSettingsConfigurationElement;
                    // Base CopyTo fills Address, Login and Password on the target. The two flags
                    // are copied after it.
                    base.CopyTo(set);
                    set.UseDefaultWebProxy = UseDefaultWebProxy;
                    set.BypassProxyOnLocal = BypassProxyOnLocal;
                }
                else
                {
                    // The catch below also catches this ArgumentException and rethrows it wrapped.
                    // Callers see a plain Exception whose InnerException is the type error.
                    throw new ArgumentException("Параметр должен иметь тип 'ProxyConnectionSettingsConfigurationElement'.",
                                                "settings");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при копировании настроек соединения.", ex);
            }
        }

        /// <summary>
        /// Полное копирование
        /// </summary>
        public override ConfigurationElementBase Copy() //IConfigurationElement
        {
            // The new element's constructor already runs Init, so Login and Password start as ""
            // and are then overwritten by CopyTo.
            ProxyConnectionSettingsConfigurationElement newSettings = new ProxyConnectionSettingsConfigurationElement();
            CopyTo(newSettings);
            return newSettings;
        }

        public override object Clone() //IConfigurationElement - ICloneable
        {
            return Copy();
        }

        public override bool Equals(object settings)
        {
            if (settings == null) return false;
            if (!(settings is ProxyConnectionSettingsConfigurationElement)) return false;
            var newSettings = settings as ProxyConnectionSettingsConfigurationElement;

            // The base Equals compares Address, Login and Password, ignoring case, and the flags
            // are then compared by value. A plain base settings element never equals a proxy
            // element here, because the type test above rejects it.
            if (
                !base.Equals(newSettings) ||
                newSettings.UseDefaultWebProxy != UseDefaultWebProxy ||
                newSettings.BypassProxyOnLocal != BypassProxyOnLocal
                )
                return false;

            return true;
        }

        #region ToString()
        public override string ToString()
        {
            // Returns Address alone, so two elements that differ only in flags or credentials
            // print the same. If Address cannot be read, the base getter makes this null.
            return Address;
        }
        #endregion

    }
}
