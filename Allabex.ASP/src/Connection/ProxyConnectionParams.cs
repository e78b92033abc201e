/*
 * Holds proxy connection parameters: the inherited address data plus two flags, one for the system
 * proxy and one to bypass the proxy for local addresses. Instances can be built from a proxy
 * configuration element, copied, compared and serialized. The serialization constructor and
 * GetObjectData read and write the two flags under the same keys, after the base type handles its
 * own fields.
 */
using System;
using System.Runtime.Serialization;

namespace Allabex.ASP.Connection
{
    /// <summary>
    /// Параметры прокси-сервера
    /// </summary>
    [Serializable]
    public class ProxyConnectionParams : BaseConnectionParams, ICloneable, ISerializable
    {
        #region - Конструктор -
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ProxyConnectionParams()
        {
        }

        /// <summary>
        /// Интсаниализация из serialization-информации
        /// </summary>
        protected ProxyConnectionParams( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // Keys must match those written in GetObjectData; a missing key makes GetBoolean throw
            // a SerializationException.
            UseDefaultWebProxy = info.GetBoolean( "UseDefaultWebProxy" );
            BypassProxyOnLocal = info.GetBoolean( "BypassProxyOnLocal" );
        }
        #endregion

        #region - Свойства -
        /// <summary>
        /// Брать настройки прокси-сервера из системы
        /// </summary>
        public bool UseDefaultWebProxy { get; set; }

        /// <summary>
        /// Для локальных адресов соединяться напрямую
        /// </summary>
        public bool BypassProxyOnLocal { get; set; }
        #endregion

        #region - Методы -
        /// <summary>
        /// Копировать свойства этого объекта в объект
        /// </summary>
        public override void CopyTo( BaseConnectionParams connParams )
        {
            base.CopyTo( connParams );

            // A target that is only a BaseConnectionParams receives the base fields but not the
            // two flags.
            var proxy = connParams as ProxyConnectionParams;
            if (proxy != null)
            {
                proxy.UseDefaultWebProxy = UseDefaultWebProxy;
                proxy.BypassProxyOnLocal = BypassProxyOnLocal;
            }
        }

        /// <summary>
        /// Создать копию объекта
        /// </summary>
        public override object Clone()
        {
            var newParams = new ProxyConnectionParams();
            CopyTo( newParams );

            return newParams;
        }

        /// <summary>
        /// Проверка этого объекта и указанного объекта на равенство
        /// </summary>
        public override bool Equals( object connParams )
        {
            // Anything that is not a ProxyConnectionParams, including null, is unequal. The base
            // comparison decides on the inherited fields before the flags are checked.
            var pars = connParams as ProxyConnectionParams;
            if (pars == null || !base.Equals( pars ))
                return false;

            return pars.UseDefaultWebProxy == UseDefaultWebProxy &&
                pars.BypassProxyOnLocal == BypassProxyOnLocal;
        }

        /// <summary>
        /// Заполняет объект SerializationInfo данными для десериализации.
        /// </summary>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );

            info.AddValue( "UseDefaultWebProxy", UseDefaultWebProxy );
            info.AddValue( "BypassProxyOnLocal", BypassProxyOnLocal );
        }

        /// <summary>
        /// Создать параметры прокси-сервера из конфигурации
        /// </summary>
        /// <param name="configElement">Элемент конфигурации</param>
        public static ProxyConnectionParams CreateFromConfigSettings( ProxyConnectionSettingsConfigurationElement configElement )
        {
            try
            {
                var pars = new ProxyConnectionParams();

                // The address string is parsed by a BaseConnectionParams and copied in; with an
                // empty address, the new object keeps its default address.
                if (!String.IsNullOrEmpty( configElement.Address ))
                    new BaseConnectionParams( configElement.Address ).CopyTo( pars );

                // Login and Password are assigned after the parse, so they replace any user name
                // or password carried by the address string.
                pars.Address.UserName = configElement.Login;
                pars.Address.Password = configElement.Password;
                pars.UseDefaultWebProxy = configElement.UseDefaultWebProxy;
                pars.BypassProxyOnLocal = configElement.BypassProxyOnLocal;

                return pars;
            }
            catch (Exception ex)
            {
                // Any failure, such as a null configElement, is rethrown wrapped, with the
                // original as InnerException.
                throw new Exception( "Ошибка при создании параметров прокси-сервера.", ex );
            }
        }
        #endregion
    }
}
