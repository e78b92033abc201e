using System;
using System.Runtime.Serialization;
using Allabex.ASP.Core.Configuration;

namespace Allabex.ASP.Connection
{
    /// <summary>
    /// Параметры соединения (базовые)
    /// </summary>
    [Serializable]
    public class BaseConnectionParams : ICloneable, ISerializable
    {
        #region - Константы -
        /// <summary>
        /// Схема по умолчанию
        /// </summary>
        public const string DEFAULT_SCHEME = "http";

        /// <summary>
        /// Host по умолчанию
        /// </summary>
        public const string DEFAULT_HOST = "localhost";

        /// <summary>
        /// Порт по умолчанию
        /// </summary>
        public const int DEFAULT_PORT = 80;
        #endregion

        #region - Конструктор -
        /// <summary>
        /// Инициализация из значений по умолчанию
        /// </summary>
        public BaseConnectionParams()
        {
            Address = new UriBuilder();
            Init();
        }

        /// <summary>
        /// Инициализация из URI
        /// </summary>
        /// <param name="uri">Строкове представление URI</param>
        public BaseConnectionParams( string uri )
        {
            Address = new UriBuilder( uri );
            Init();
        }

        /// <summary>
        /// Инициализация из значений из URI
        /// </summary>
        /// <param name="uri">Объект, содержащий URI для идентификация ресурса</param>
        public BaseConnectionParams( Uri uri )
        {
            Address = new UriBuilder( uri );
            Init();
        }

        /// <summary>
        /// Инициализация с заданными схемой и хостом
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="host">Host</param>
        public BaseConnectionParams( string scheme, string host )
        {
            Address = new UriBuilder( scheme, host );
            Init();
        }

        /// <summary>
        /// Инициализация с заданными схемой, хостом и портом
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="host">Host</param>
        /// <param name="port">Порт</param>
        public BaseConnectionParams( string scheme, string host, int port )
        {
            Address = new UriBuilder( scheme, host, port );
            Init();
        }

        /// <summary>
        /// Инициализация с заданными схемой, хостом, портом и путем
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="host">Host</param>
        /// <param name="port">Порт</param>
        /// <param name="path">Путь</param>
        public BaseConnectionParams( string scheme, string host, int port, string path )
        {
            Address = new UriBuilder( scheme, host, port, path );
            Init();
        }

        /// <summary>
        /// Инициализация с заданными схемой, хостом, портом и путем
        /// </summary>
        /// <param name="scheme">Схема</param>
        /// <param name="host">Host</param>
        /// <param name="port">Порт</param>
        /// <param name="path">Путь</param>
        public BaseConnectionParams( string scheme, string host, int port, string path, string extraValue )
        {
            Address = new UriBuilder( scheme, host, port, path, extraValue );
            Init();
        }

        /// <summary>
        /// Интсаниализация из serialization-информации
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected BaseConnectionParams( SerializationInfo info, StreamingContext context )
        {
            if (info == null) throw new ArgumentNullException( "info" );

            Init();

            Address = new UriBuilder();
            Address.Scheme = info.GetString( "Scheme" );
            Address.Host = info.GetString( "Host" );
            Address.Port = info.GetInt32( "Port" );
            Address.Path = info.GetString( "Path" );
            Address.Query = info.GetString( "Query" ).TrimStart( '?' );
            Address.Fragment = info.GetString( "Fragment" ).TrimStart( '#' );
            Address.UserName = info.GetString( "UserName" );
            Address.Password = info.GetString( "Password" );
        }

        /// <summary>
        /// Дополнительная инициализация объекта
        /// </summary>
        protected virtual void Init()
        {

        }
        #endregion

        #region - Свойства -
        /// <summary>
        /// Uri сервера
        /// </summary>
        public UriBuilder Address { get; set; }
        #endregion

        #region - Методы -
        /// <summary>
        /// Копировать свойства этого объекта в объект 
        /// </summary>
        /// <param name="connParams"></param>
        public virtual void CopyTo( BaseConnectionParams connParams )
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
            }
            catch (Exception ex)
            {
                throw new Exception( "Ошибка при копировании значений свойств объекта.", ex );
            }
        }

        /// <summary>
        /// Создать копию объекта
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            var newConnParams = new BaseConnectionParams();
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

            if (!(connParams is BaseConnectionParams))
                return false;

            if (base.Equals( connParams ))
                return true;

            var basePars = connParams as BaseConnectionParams;

            //Address
            if (!basePars.Address.Equals( Address ))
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
        public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Scheme", Address.Scheme );
            info.AddValue( "Host", Address.Host );
            info.AddValue( "Port", Address.Port );
            info.AddValue( "Path", Address.Path );
            info.AddValue( "Query", Address.Query );
            info.AddValue( "Fragment", Address.Fragment );
            info.AddValue( "UserName", Address.UserName );
            info.AddValue( "Password", Address.Password );
        }

        /// <summary>
        /// Вернуть строковое представление объекта с данными, полученными из URI
        /// </summary>
        /// <returns></returns>
        public string ToString( UriComponents format )
        {
            try
            {
                return Address.Uri.GetComponents( format, UriFormat.Unescaped ).TrimEnd( new char[] { '/' } );
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Вернуть строковое представление объекта с данными, полученными из URI
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString( UriComponents.HttpRequestUrl );
        } 
        #endregion
    }
}
