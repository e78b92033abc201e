using System;
using System.Runtime.Serialization;
using Allabex.ASP.Connection;
using Allabex.ASP.Core.Configuration;
using Allabex.ASP.Core.Extensions;

namespace Allabex.ASP
{
    /// <summary>
    /// Класс, описывающий параметры подключения
    /// </summary>
    [Serializable]
    public class ConnectionParams : BaseConnectionParams, ICloneable, ISerializable
    {
        #region - Константы -
        /// <summary>
        /// Время ожидания для запросов по умолчанию
        /// </summary>
        public const int DEFAULT_TIMEOUT = 60;
        #endregion

        #region - Поля -
        /// <summary>
        /// Время ожидания для запросов
        /// </summary>
        private int fTimeout;

        /// <summary>
        /// Данные прокси-сервера
        /// </summary>
        private ProxyConnectionParams fProxy;
        #endregion

        #region - Конструктор -
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ConnectionParams()
        {
            Proxy = new ProxyConnectionParams();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serverUrl">Url сервера</param>
        public ConnectionParams( string serverUrl )
            : base( serverUrl )
        {
            Proxy = new ProxyConnectionParams();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="serverUri">Uri сервера</param>
        public ConnectionParams( Uri serverUri )
            : base( serverUri )
        {
            Proxy = new ProxyConnectionParams();
        }
        
        /// <summary>
        /// Интсаниализация из serialization-информации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ConnectionParams( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            if (info == null) throw new ArgumentNullException( "info" );
            Init();
            Timeout = info.GetInt32( "Timeout" );
            UseProxy = info.GetBoolean( "UseProxy" );
            Proxy = (ProxyConnectionParams)info.GetValue( "Proxy", typeof( ProxyConnectionParams ) );
        }

        /// <summary>
        /// Дополнительная инициализация объекта
        /// </summary>
        protected override void Init()
        {
            Timeout = DEFAULT_TIMEOUT;
        }
        #endregion

        #region - Свойства -
        /// <summary>
        /// Время ожидания для запросов (в секундах)
        /// </summary>
        public int Timeout
        {
            get { return fTimeout; }
            set
            {
                if (value < 0)
                    throw new ArgumentException( "Недопустимое значение свойства 'Timeout'.", "Timeout" );

                fTimeout = value;
            }
        }

        /// <summary>
        /// Флаг использования прокси-сервера для запросов
        /// </summary>
        public bool UseProxy { get; set; }

        /// <summary>
        /// Данные прокси-сервера
        /// </summary>
        public ProxyConnectionParams Proxy
        {
            get { return fProxy; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException( "Proxy" );
                fProxy = value;
            }
        }
        #endregion

        #region - Методы -
        /// <summary>
        /// Копировать свойства этого объекта в объект 
        /// </summary>
        /// <param name="connParams"></param>
        public virtual void CopyTo( ConnectionParams connParams )
        {
            try
            {
                if (connParams == null)
                    throw new ArgumentNullException( "connParams", "Недопустимое значение параметра 'connParams'." );

                connParams.Address.Scheme = Address.Scheme;
                connParams.Address.Host = Address.Host;
                connParams.Address.Port = Address.Port;
                connParams.Address.Path = Address.Path;
                connParams.Address.Query = Address.Query.TrimStart( '?' );
                connParams.Address.Fragment = Address.Fragment.TrimStart( '#' );
                connParams.Address.UserName = Address.UserName;
                connParams.Address.Password = Address.Password;

                connParams.Timeout = Timeout;
                connParams.UseProxy = UseProxy;
            }
            catch (Exception ex)
            {
                throw new Exception( "Ошибка при копировании значений свойств объекта.", ex );
            }

            if (Proxy != null && connParams.Proxy != null)
                Proxy.CopyTo( connParams.Proxy );
        }

        /// <summary>
        /// Создать копию объекта
        /// </summary>
        /// <returns></returns>
        public new virtual object Clone()
        {
            var newConnParams = new ConnectionParams();
            CopyTo( newConnParams );

            return newConnParams;
        }

        /// <summary>
        /// Проверка этого объекта и указанного объекта на равенство
        /// </summary>
        /// <param name="connParams">Объект, представляющий параметры подключения</param>
        /// <returns>Результат проверки</returns>
        public override bool Equals( object connParams )
        {
            if (connParams == null)
                return false;

            if (!(connParams is ConnectionParams))
                return false;

            var pars = connParams as ConnectionParams;

            //BaseConnectionParams
            if (!base.Equals( pars ))
                return false;

            //Other params
            if (pars.Timeout != Timeout ||
                pars.UseProxy != UseProxy ||
                !pars.Proxy.Equals( Proxy ))
                return false;

            return true;
        }

        /// <summary>
        /// Заполняет объект SerializationInfo данными, необходимыми
        /// для десериализации объекта ConnectionParams.
        /// </summary>
        /// <param name="info">SerializationInfo, содержащий
        /// информацию, необходимую для сериализации объекта ConnectionParams.</param>
        /// <param name="context">Описывает источник и цель данного сериализированного потока.</param>
        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            //BaseConnectionParams
            base.GetObjectData( info, context );

            //Other params
            info.AddValue( "Timeout", Timeout );
            info.AddValue( "UseProxy", UseProxy );
            info.AddValue( "Proxy", Proxy );
        }

        /// <summary>
        /// Создать объект с параметрами подключения из конфигурации
        /// </summary>
        /// <param name="configElement">Элемент конфигурации</param>
        /// <returns></returns>
        public static ConnectionParams CreateFromConfigSettings( ConnectionSettingsConfigurationElement configElement )
        {
            try
            {
                ConnectionParams pars;
                
                if (!String.IsNullOrEmpty( configElement.Address ))
                    pars = new ConnectionParams( configElement.Address );
                else
                {
                    pars = new ConnectionParams();
                    pars.Address.Scheme = "";
                    pars.Address.Host = "";
                    pars.Address.Port = 0;
                    pars.Address.Path = "";
                }

                pars.Address.UserName = configElement.Login;
                pars.Address.Password = configElement.Password;

                pars.Timeout = configElement.Timeout;
                pars.UseProxy = configElement.UseProxy;
                pars.Proxy = ProxyConnectionParams.CreateFromConfigSettings( configElement.Proxy );

                return pars;
            }
            catch (Exception ex)
            {
                throw new Exception( "Ошибка при создании параметров подключения.", ex );
            }
        }
        #endregion
    }
}
