/*
 * Talks to an application server. Each instance holds a cloned copy of the connection parameters,
 * a cookie container, and the session and app identity that RequestUrl writes into request
 * parameters. Each instance registers itself in a static table shared by all instances, keyed by
 * connection string or alias, and the first instance ever built is also kept in Service. Calls go
 * through overload chains that fill defaults (no type, then GET), build RequestParams, wrap them
 * in a Request<TResult>, and run it either blocking or asynchronously. While a request runs it
 * sits in Requests, so AbortRequests and Dispose can abort it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Allabex.ASP.Core.Collections;
using System.Security.Cryptography;
using NLog;
using Newtonsoft.Json;

namespace Allabex.ASP
{
    public class ServiceClient : IDisposable
    {
        /// <summary>
        /// The protected constructor sets this only while it is still null, so it holds the first
        /// ServiceClient constructed. Nothing here resets it, and Create uses it only to reach the
        /// shared server table.
        /// </summary>
        public static ServiceClient Service { get; private set; }

        /// <summary>
        /// Backing delegates for the public events. The add and remove accessors change them under
        /// lock(this), the same lock that Dispose takes.
        /// </summary>
        private event EventHandler<RequestProgressEventArgs> m_SendProgress;
        private event EventHandler<ResponseProgressEventArgs> m_ReceiveProgress;
        private event EventHandler<RequestCompletedEventArgs> m_RequestCompleted;

        /// <summary>
        /// Format string for the wrapper exception raised when an event handler throws. {0}
        /// receives the event name.
        /// </summary>
        private static readonly string errorEventMessage = "Ошибка при обработке события {0}.";

        /// <summary>
        /// Static, so every instance reads and writes one table. The indexer below is its only user
        /// here, and it treats a missing key as a null item.
        /// </summary>
        private static ThreadSafeStringIgnoreCaseKeyedCollection<CollectionItem> servers= new ThreadSafeStringIgnoreCaseKeyedCollection<CollectionItem>();
        /// <summary>
        /// Created lazily by Requests. Holds requests started by Request or RequestAsync until they
        /// finish, are aborted, or the client is disposed.
        /// </summary>
        private List<IRequest> m_Requests;

        /// <summary>
        /// Pairs a registration key with its client. GetKey gives ServerName to the keyed
        /// collection as the lookup key.
        /// </summary>
        private class CollectionItem : Core.Collections.ICollectionItem
        {
            public string ServerName { get; set; }
            public ServiceClient Server { get; set; }

            #region ICollectionItem
            string Core.Collections.ICollectionItem.GetKey()
            {
                return ServerName;
            }
            #endregion
        }



        /// <summary>
        /// Set by the first Dispose call, so any later call does nothing.
        /// </summary>
        protected bool disposed;

        #region Constructors

        /// <summary>
        /// Every public constructor chains here, so each client gets its own cookie container, and
        /// the first client built becomes Service.
        /// </summary>
        protected ServiceClient()
        {
            Cookies = new CookieContainer();
            if (Service == null) Service = this;
        }

        /// <summary>
        /// The parameters are cloned so later changes to the caller's object do not reach this
        /// client. The client registers under connParams.ToString(); a client already under that
        /// key is disposed and replaced.
        /// </summary>
        public ServiceClient(ConnectionParams connParams)
            : this()
        {
            if (connParams == null) throw new ArgumentNullException("connParams", "Не заданы параметры подключения к серверу приложений.");
            ConnectionParams = (ConnectionParams)connParams.Clone();
            this[connParams.ToString()] = this;
        }

        /// <summary>
        /// Like the constructor above, but registers under the alias instead of the connection
        /// string. Alias itself is not set here; Create sets it.
        /// </summary>
        public ServiceClient(ConnectionParams connParams, string alias)
            : this()
        {
            if (connParams == null) throw new ArgumentNullException("connParams", "Не заданы параметры подключения к серверу приложений.");
            if (String.IsNullOrEmpty(alias)) throw new ArgumentException("Недопустимое значение.", "alias");

            ConnectionParams = (ConnectionParams)connParams.Clone();

            this[alias] = this;
        }

        #endregion

        #region Events
        public event EventHandler<RequestProgressEventArgs> SendProgress
        {
            add
            {
                lock (this)
                {
                    m_SendProgress += value;
                }
            }

            remove
            {
                lock (this)
                {
                    m_SendProgress -= value;
                }
            }
        }

        public event EventHandler<ResponseProgressEventArgs> ReceiveProgress
        {
            add
            {
                lock (this)
                {
                    m_ReceiveProgress += value;
                }
            }

            remove
            {
                lock (this)
                {
                    m_ReceiveProgress -= value;
                }
            }
        }

        public event EventHandler<RequestCompletedEventArgs> RequestCompleted
        {
            add
            {
                lock (this)
                {
                    m_RequestCompleted += value;
                }
            }

            remove
            {
                lock (this)
                {
                    m_RequestCompleted -= value;
                }
            }
        }

        /// <summary>
        /// Calls the handlers while holding a lock on the current delegate object, and checks the
        /// delegate again once the lock is held. An exception from a handler is rethrown wrapped,
        /// with a message that names RequestProgress.
        /// </summary>
        private void OnSendProgress(RequestProgressEventArgs args)
        {
            if (m_SendProgress != null)
            {
                lock (m_SendProgress)
                {
                    if (m_SendProgress != null)
                    {
                        try
                        {
                            m_SendProgress(this, args);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format(errorEventMessage, "RequestProgress"), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as OnSendProgress, but the wrapper message names ResponseProgress.
        /// </summary>
        private void OnReceiveProgress(ResponseProgressEventArgs args)
        {
            if (m_ReceiveProgress != null)
            {
                lock (m_ReceiveProgress)
                {
                    if (m_ReceiveProgress != null)
                    {
                        try
                        {
                            m_ReceiveProgress(this, args);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format(errorEventMessage, "ResponseProgress"), e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern again, with RequestCompleted in the message. It runs inside the completion
        /// handler that RequestAsync attaches.
        /// </summary>
        private void OnRequestCompleted(RequestCompletedEventArgs args)
        {
            if (m_RequestCompleted != null)
            {
                lock (m_RequestCompleted)
                {
                    if (m_RequestCompleted != null)
                    {
                        try
                        {
                            m_RequestCompleted(this, args);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format(errorEventMessage, "RequestCompleted"), e);
                        }
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set only by Create, on a client it builds through the alias constructor. Clients built
        /// any other way keep null here.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Имя приложения.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Версия приложения.
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Reads and writes the static table, so any instance can look up any registered client. A
        /// name with no entry returns null.
        /// </summary>
        public ServiceClient this[string serviceName]
        {
            get
            {
                var item = servers[serviceName];
                if (item != null) return item.Server;
                return null;
            }

            // Private, so only the constructors register clients. Replacing an existing entry
            // first calls Dispose(true, true) on the old client, which aborts and disposes its
            // tracked requests.
            private set
            {
                if (servers[serviceName] == null)
                {
                    CollectionItem item = new CollectionItem();
                    item.ServerName = serviceName;
                    item.Server = value;
                    servers[serviceName] = item;
                }
                else
                {
                    var old = servers[serviceName].Server;
                    old.Dispose(true, true);
                    CollectionItem item = new CollectionItem();
                    item.ServerName = serviceName;
                    item.Server = value;
                    servers[serviceName] = item;
                }
            }
        }

        /// <summary>
        /// Сессия сервера приложений.
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// Список запросов, выполняемых методом.
        /// </summary>
        public List<IRequest> Requests
        {
            // Creates the list on first access. Code in this class locks on the returned list
            // whenever it changes it.
            get
            {
                if (m_Requests == null) m_Requests = new List<IRequest>();
                return m_Requests;
            }
        }

        /// <summary>
        /// Cookie-коллекция.
        /// </summary>
        public CookieContainer Cookies { get; set; }

        /// <summary>
        /// Параметры соединения с сервером.
        /// </summary>
        public ConnectionParams ConnectionParams { get; private set; }
        
        /// <summary>
        /// адрес сервера без endpoint
        /// </summary>
        public string BaseAddress { 
            get 
            { 
                // Removes every occurrence of the ENDPOINT name from the connection string, then
                // trims trailing slashes, so the result never ends in '/'.
                return ConnectionParams.ToString().Replace(RequestParamsNames.ENDPOINT, "").TrimEnd('/'); }
            }
        #endregion

        #region Methods

        /// <summary>
        /// Overload chain: a null type here, then GET, then CreateRequestParams, ending in the
        /// RequestParams overload.
        /// </summary>
        public string RequestUrl(string methodName, object methodParams, DataFormat format)
        {
            return RequestUrl(null, methodName, methodParams, format);
        }

        public string RequestUrl(Type type, string methodName, object methodParams, DataFormat format)
        {
            return RequestUrl("GET", type, methodName, methodParams, format);
        }


        public string RequestUrl(string http, Type type, string methodName, object methodParams, DataFormat format)
        {
            RequestParams p = CreateRequestParams(http, type, methodName, methodParams, format);
            return RequestUrl(p);
        }

        public string RequestUrl(RequestParams requestParams)
        {
            // The current SessionID and hosted app are stamped onto the passed params object, as
            // the client's requests do, which mutates the caller's instance.
            requestParams.SessionID = SessionID;
            requestParams.AppName = AppName;
            requestParams.AppVersion = AppVersion;
            return Allabex.ASP.Request<Stream>.CreateUrl(ConnectionParams, requestParams);
        }

        /// <summary>
        /// These static helpers use no client state. Unlike RequestUrl, they write nothing onto
        /// requestParams.
        /// </summary>
        public static string CreateRequestUrl<TResult>(string serviceAddress, RequestParams requestParams)
        {
            return Allabex.ASP.Request<TResult>.CreateUrl(serviceAddress, requestParams);
        }

        public static string CreateRequestUrl<TResult>(Uri serviceAddress, RequestParams requestParams)
        {
            return Allabex.ASP.Request<TResult>.CreateUrl(serviceAddress, requestParams);
        }

        public static string CreateRequestUrl<TResult>(ConnectionParams connParams, RequestParams requestParams)
        {
            return Allabex.ASP.Request<TResult>.CreateUrl(connParams, requestParams);
        }


        /// <summary>
        /// Same defaults as RequestUrl: a null type, then GET.
        /// </summary>
        public Request<TResult> CreateRequest<TResult>(string methodName, object methodParams, DataFormat format)
        {
            return CreateRequest<TResult>(null, methodName, methodParams, format);
        }

        public Request<TResult> CreateRequest<TResult>(Type type, string methodName, object methodParams, DataFormat format)
        {
            return CreateRequest<TResult>("GET", type, methodName, methodParams, format);
        }

        public Request<TResult> CreateRequest<TResult>(string http, Type type, string methodName, object methodParams, DataFormat format)
        {
            RequestParams p = CreateRequestParams(http, type, methodName, methodParams, format);
            return CreateRequest<TResult>(p);
        }

        public Request<TResult> CreateRequest<TResult>(RequestParams requestParams)
        {
            // Ties the new request to this client but does not add it to Requests. Only Request
            // and RequestAsync track requests.
            return new Request<TResult>(ConnectionParams, requestParams) { Service = this };
        }


        public TResult Request<TResult>(string methodName, object methodParams, DataFormat format)
        {
            return Request<TResult>(null, methodName, methodParams, format);
        }

        public TResult Request<TResult>(Type type, string methodName, object methodParams, DataFormat format)
        {
            return Request<TResult>("GET", type, methodName, methodParams, format);
        }

        public TResult Request<TResult>(string http, Type type, string methodName, object methodParams, DataFormat format)
        {
            RequestParams p = CreateRequestParams(http, type, methodName, methodParams, format);
            return Request<TResult>(p);
        }

        public TResult Request<TResult>(RequestParams requestParams)
        {
            Request<TResult> request = CreateRequest<TResult>(requestParams);
            return Request<TResult>(request);
        }

        /// <summary>
        /// Accepts a request built elsewhere and rebinds it to this client before running it.
        /// </summary>
        public TResult Request<TResult>(Request<TResult> request)
        {
            request.Service = this;

            // Registering before Execute lets AbortRequests or Dispose on another thread reach the
            // request while Execute blocks.
            lock (Requests)
            {
                Requests.Add(request);
            }
            TResult res;
            try
            {
                res = request.Execute();
            }
            finally
            {
                // Runs whether Execute returns or throws. If AbortRequests has already cleared the
                // list, Remove finds nothing. The request is not disposed here, unlike in the
                // asynchronous path.
                lock (Requests)
                {
                    Requests.Remove(request);
                }
                request.Service = null;
            }
            return res;
        }


        /// <summary>
        /// The asynchronous overloads follow the same default chain as Request: a null type, then
        /// GET.
        /// </summary>
        public void RequestAsync<TResult>(string methodName, object methodParams, DataFormat format,
            Action<IProgress> onSendProgress, Action<IProgress> onReceiveProgress,
            Action<IRequestCompleted> onCompleted)
        {
            RequestAsync<TResult>(null, methodName, methodParams, format, onSendProgress, onReceiveProgress, onCompleted);
        }

        public void RequestAsync<TResult>(Type @class, string methodName, object methodParams, DataFormat format,
            Action<IProgress> onSendProgress, Action<IProgress> onReceiveProgress,
            Action<IRequestCompleted> onCompleted)
        {
            RequestAsync<TResult>("GET", @class, methodName, methodParams, format, onSendProgress, onReceiveProgress, onCompleted);
        }

        public void RequestAsync<TResult>(string http, Type @class, string methodName, object methodParams, DataFormat format,
            Action<IProgress> onSendProgress, Action<IProgress> onReceiveProgress,
            Action<IRequestCompleted> onCompleted)
        {
            RequestParams p = CreateRequestParams(http, @class, methodName, methodParams, format);
            RequestAsync<TResult>(p, onSendProgress, onReceiveProgress, onCompleted);
        }


        public void RequestAsync<TResult>(RequestParams requestParams,
            Action<IProgress> onSendProgress, Action<IProgress> onReceiveProgress,
            Action<IRequestCompleted> onCompleted)
        {
            Request<TResult> request = CreateRequest<TResult>(requestParams);
            RequestAsync<TResult>(request, onSendProgress, onReceiveProgress, onCompleted);
        }


        public void RequestAsync<TResult>(Request<TResult> request,
            Action<IProgress> onSendProgress, Action<IProgress> onReceiveProgress,
            Action<IRequestCompleted> onCompleted)
        {
            // All handlers are attached before ExecuteAsync, so no progress or completion is
            // missed.
            request.Service = this;

            lock (Requests)
            {
                Requests.Add(request);
            }

            // The per-call callback runs first, then the instance event. A null callback is
            // skipped.
            request.SendProgress += (s, e) =>
            {
                if (onSendProgress != null) onSendProgress(e);
                OnSendProgress(e);
            };

            request.ReceiveProgress += (s, e) =>
            {
                if (onReceiveProgress != null) onReceiveProgress(e);
                OnReceiveProgress(e);
            };

            // On completion the request leaves Requests. Its result, error and cancel flag are
            // wrapped in RequestCompletedEventArgs, which the callback and then the
            // RequestCompleted event receive.
            request.Completed += (s, e) =>
            {
                lock (Requests)
                {
                    Requests.Remove(request);
                }

                RequestCompletedEventArgs args = new RequestCompletedEventArgs(request, e.Result, e.Error, e.Cancelled);

                if (onCompleted != null) onCompleted(args);
                OnRequestCompleted(args);
                // Disposal comes after both notifications, so handlers can still reach the request
                // through args.
                request.Dispose();
            };

            request.ExecuteAsync();
        }


        /// <summary>
        /// Aborts every tracked request and empties the list under its lock. Completion handlers
        /// and the finally block in Request remove under the same lock, so they wait and then find
        /// nothing to remove.
        /// </summary>
        public void AbortRequests()
        {
            lock (Requests)
            {
                foreach (IRequest request in Requests)
                {
                    request.AbortRequest();
                }
                Requests.Clear();
            }
        }

        /// <summary>
        /// Parameter naming depends on format. With Binary, an object[] is spread as Param0, Param1
        /// and so on: for example, {a, b} gives Param0=a and Param1=b. Any other value, or Json
        /// format, is sent as a single "Param". For other formats, or null methodParams, no
        /// parameters are added.
        /// </summary>
        private RequestParams CreateRequestParams(string http, Type type, string methodName, object methodParams, DataFormat format)
        {
            RequestParams p = new RequestParams();
            p.HttpMethod = http;
            // A null type leaves AssemblyQualifiedName null.
            p.Method.AssemblyQualifiedName = type == null ? null : type.AssemblyQualifiedName;
            p.Method.Name = methodName;
            p.Format = format;

            if (methodParams != null)
            {
                if (format == DataFormat.Binary)
                {
                    if (methodParams is object[])
                    {
                        for (int i = 0; i < ((object[])methodParams).Length; i++)
                        {
                            p.Method.AddParam(string.Format("Param{0}", i), ((object[])methodParams)[i]);
                        }
                    }
                    else
                    {
                        p.Method.AddParam("Param", methodParams);
                    }
                }
                else if (format == DataFormat.Json)
                {
                    p.Method.AddParam("Param", methodParams);
                }
            }
            return p;
        }

        /// <summary>
        /// A null connParams passes a null alias on. The two-argument Create then throws
        /// ArgumentNullException for connParams before it checks the alias.
        /// </summary>
        public static ServiceClient Create(ConnectionParams connParams)
        {
            return Create(connParams, connParams?.ToString());
        }

        public static ServiceClient Create(ConnectionParams connParams, string alias)
        {
            if (connParams == null) throw new ArgumentNullException("connParams", "Не заданы параметры подключения к серверу приложений.");
            if (String.IsNullOrEmpty(alias)) throw new ArgumentException("Недопустимое значение.", "alias");
            // The first client ever made becomes Service and is registered under the connection string.
            if (Service == null) new ServiceClient(connParams);
            // The indexer reads the static table, so Service is only used here to reach it.
            // Example: the first Create(p) builds a client registered under p.ToString(), finds it
            // here, and returns it with Alias still null.
            ServiceClient srv = Service[alias];
            if (srv == null)
            {
                // The constructor registers the new client under the alias.
                srv = new ServiceClient(connParams, alias);
                // Example: a later Create(p, "x") finds nothing under "x", builds a second client
                // registered as "x", and returns it with Alias set to "x". Calling it again
                // returns that same client.
                srv.Alias = alias;
            }
            return srv;
        }

        /// <summary>
        /// Takes the same lock(this) as the event accessors. Only the first call does any work.
        /// When disposing is false, as it is from the finalizer, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing, bool immediately)
        {
            //Synchronizes access such that only one thread at a time can access the block. 
            lock (this)
            {
                // If you need thread safety, use a lock around these  
                // operations, as well as in your methods that use the resource. 
                if (!disposed)
                {
                    // Clears the completed and receive handlers, then aborts and disposes every
                    // tracked request.
                    if (disposing)
                    {
                        // Освободим вложеные ресурсы
                        m_RequestCompleted = null;
                        m_ReceiveProgress = null;
                        // Requests are aborted and disposed but left in the list. This instance
                        // also stays in the static server table. The list is locked as the
                        // completing requests lock it to remove themselves.
                        lock (Requests)
                        {
                            foreach (IRequest r in Requests)
                            {
                                r.AbortRequest();
                                ((IDisposable)r).Dispose();
                            }
                        }
                    }
                    // Indicate that the instance has been disposed.
                    disposed = true;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        void IDisposable.Dispose()
        {
            // Call the Dispose(bool, bool) helper and indicate  
            // that we are explicitly disposing 
            this.Dispose(true, false);

            // Tell the garbage collector that the object doesn't require any 
            // cleanup when collected since Dispose was called explicitly. 
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was never called, because IDisposable.Dispose suppresses
        /// finalization. It passes disposing=false, so no other objects are touched.
        /// </summary>
        ~ServiceClient()
        {
            this.Dispose(false, false);
        }
        #endregion


        /// <summary>
        /// Returns the connection string, which is also the registration key the single-argument
        /// constructor uses.
        /// </summary>
        public override string ToString()
        {
            return this.ConnectionParams.ToString();
        }

        #endregion
    }
}
