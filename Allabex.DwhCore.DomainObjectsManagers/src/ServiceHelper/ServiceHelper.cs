/*
 * Sends a command to the application server over SOAP and returns its reply as bytes.
 * ExecuteServiceCommand creates a new client for each call and sets it up from the application
 * settings. It then passes the connection string, command timeout, code and packed arguments to
 * Execute. Execute sends them through Invoke. The client is disposed when the call returns.
 */
using System;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.Utils;

namespace Allabex.DwhCore.ServiceHelper
{
    /// <summary>
    /// SOAP-клиент веб-сервиса приложения (метод Execute, пространство имён http://allabex.ru/).
    /// </summary>
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://allabex.ru/")]
    public class ServiceHelper : SoapHttpClientProtocol
    {
        /// <summary>
        /// Выполняет на сервере метод methodName типа typeName из сборки fullAssemblyName с аргументами
        /// команды. Адрес, таймаут (в секундах) и прокси берутся из CoreSettings.App. Аргументы уходят
        /// сериализованными и сжатыми (null, если их нет); ответ возвращается как пришёл, сжатым,
        /// если doCompression.
        /// </summary>
        public static byte[] ExecuteServiceCommand(string fullAssemblyName, string typeName, string methodName,
            bool doCompression, CommandArguments arguments)
        {
            AppCoreSettings settings = CoreSettings.App;
            using (ServiceHelper service = new ServiceHelper())
            {
                service.Url = settings.AppServer;
                // Timeout takes milliseconds, so a setting of 30 seconds becomes 30000.
                service.Timeout = settings.WebserviceTimeout * 1000;
                if (settings.UseProxy)
                {
                    int port;
                    // If ProxyPort is not a number, TryParse leaves port at 0, and that 0 is then
                    // used for the explicit proxy.
                    int.TryParse(settings.ProxyPort, out port);
                    service.Proxy = settings.UseDefaultProxySettings ? WebRequest.GetSystemWebProxy() : new WebProxy(settings.ProxyAdress, port);
                    // When user authentication is not chosen, the proxy gets the default
                    // credentials of the running process.
                    service.Proxy.Credentials = settings.UseUserProxyAuth
                        ? new NetworkCredential(settings.ProxyLogin, settings.ProxyPassword, settings.ProxyDomain)
                        : CredentialCache.DefaultCredentials;
                }

                object cargs = arguments.Arguments == null ? null : KSZipHandler.Compress(ObjectSerializer.Serialize(arguments.Arguments));
                return service.Execute(fullAssemblyName, typeName, methodName, arguments.ConnectionString,
                    arguments.CommandTimeout, arguments.Code, doCompression, cargs);
            }
        }

        /// <summary>
        /// The action and namespaces must match the server's Execute operation, and the reply
        /// element is read as base64 binary.
        /// </summary>
        [SoapDocumentMethod("http://allabex.ru/Execute", RequestNamespace = "http://allabex.ru/", ResponseNamespace = "http://allabex.ru/")]
        [return: XmlElement(DataType = "base64Binary")]
        public byte[] Execute(string fullAssemblyName, string typeName, string methodName, string connectionString,
            int commandTimeout, string code, bool doCompression, object cargs)
        {
            // The array order must follow the parameter order of the server method. The return
            // value comes back at index 0 of Invoke's result.
            return (byte[])Invoke("Execute", new object[] { fullAssemblyName, typeName, methodName, connectionString,
                commandTimeout, code, doCompression, cargs })[0];
        }
    }
}
