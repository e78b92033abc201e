/*
 * Server-side session, keyed by an ID that is the one supplied, the ASP.NET session ID, or a new
 * GUID. It keeps arbitrary items in a synchronized hashtable exposed through IDictionary, a
 * lock-guarded list of errors that ExecutionContext.RegisterError forwards here, and one state
 * object mirrored into the HTTP session. ServerSession.Current reads the session stored on the
 * current ExecutionContext. Dispose abandons the HTTP session, disposes the state object and every
 * disposable item, then empties the items; the body runs at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Web.SessionState;

using System.Security.Principal;

using Allabex.ASP.Core.Collections;

namespace Allabex.ASP.Server
{
    /// <summary>
    /// Серверная сессия.
    /// </summary>
    public class ServerSession : ICollectionItem, IDictionary, IDisposable
    {      
        #region Private

        /// <summary>
        /// Коллекция элементов, ассоциированных с объектом сессии.
        /// </summary>
        private IDictionary items = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Backing field for StateObject, so the setter can find the previous value and remove it
        /// from the HTTP session.
        /// </summary>
        private object fStateObject;

        /// <summary>
        /// Guarded by locking the list itself in RegisterError, ClearError and AllErrors.
        /// </summary>
        private List<Exception> fAllErrors = new List<Exception>();

        #endregion

        #region Constructor

        /// <summary>
        /// Создаёт экземпляр объекта.
        /// </summary>
        /// <param name="httpSession">Серверная Http-сессия.</param>
        public ServerSession(HttpSessionState httpSession) : this(httpSession, null) { }

        /// <summary>
        /// Создаёт экземпляр объекта.
        /// </summary>
        /// <param name="sessionID">Уникальный ID сессии.</param>
        public ServerSession(HttpSessionState httpSession, string sessionID)
        {
            // May be null, for example when the session is created without ASP.NET session state;
            // the ID fallback below handles that.
            HttpSession = httpSession;
           
            // An empty string is treated like null, so passing "" still produces a generated or
            // HTTP-derived ID.
            if (string.IsNullOrEmpty(sessionID))
            {
                if (HttpSession == null)
                {
                    // The default GUID text has 36 characters with hyphens; removing the four
                    // hyphens leaves 32 hex digits.
                    ID = Guid.NewGuid().ToString().Replace("-", "");
                }
                else
                {
                    // Reusing the ASP.NET session ID ties this object to the same client session.
                    ID = HttpSession.SessionID;
                }
            }
            else
            {
                ID = sessionID;
            }

            // Local time; LastAccessTime starts equal to CreationTime.
            CreationTime = DateTime.Now;
            LastAccessTime = CreationTime;
        }

        #endregion
        #region Static

        public static ServerSession Current
        {
            get
            {
                // Depends on ExecutionContext.Current, which throws without an HttpContext, and on
                // its Session getter, which throws before the AllocRegisteredSession stage.
                return ExecutionContext.Current.Session;
            }
        }

        #endregion
        #region Properties
        /// <summary>
        /// Состояние сессии в пространстве приложения.
        /// </summary>
        public HttpSessionState HttpSession
        {
            get;
            set;
        }

        /// <summary>
        /// Уникальный идентификатор сессии.
        /// </summary>
        public string ID
        {
            get;
            private set;
        }

        /// <summary>
        /// Время создания экземпляра сессии.
        /// </summary>
        public DateTime CreationTime
        {
            get;
            set;
        }

        /// <summary>
        /// Время последнего доступа к сессии.
        /// </summary>
        public DateTime LastAccessTime
        {
            get;
            set;
        }

        /// <summary>
        /// Только начинается
        /// </summary>
        public bool IsNew
        {
            get;
            set;
        }

        /// <summary>
        /// Строка браузера.
        /// </summary>
        public HttpBrowserCapabilities UserBrowser
        {
            get;
            set;
        }

        /// <summary>
        /// Удостоверение пользователя.
        /// </summary>
        public WindowsIdentity UserIdentity
        {
            get;
            set;
        }

        /// <summary>
        /// Имя хоста пользователя.
        /// </summary>
        public string UserHostName
        {
            get;
            set;
        }

        /// <summary>
        /// IP-адрес хоста пользователя.
        /// </summary>
        public string UserHostAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Заголовок User-Agent.
        /// </summary>
        public string UserAgent
        {
            get;
            set;
        }

        /// <summary>
        /// Тип клиента.
        /// </summary>
        public ClientPlatformType UserClientType
        {
            get;
            set;
        }

        /// <summary>
        /// Состояние.
        /// </summary>
        public SessionStatus Status
        {
            get;
            set;
        }

        public object StateObject
        {
            get
            {
                return fStateObject;
            }
            set
            {
                // The old object is removed under its own type name before the field changes, so
                // replacing it with an object of another type leaves no stale entry.
                if (HttpSession != null && fStateObject != null)
                {
                    HttpSession.Remove(fStateObject.GetType().FullName);
                }

                // Without an HttpSession the value is kept only in this field.
                fStateObject = value;

                // Setting null only removes the old entry. The key is the runtime type's full
                // name, so the HTTP session holds one state object per type.
                if (HttpSession != null && fStateObject != null)
                {
                    HttpSession.Add(fStateObject.GetType().FullName, fStateObject);
                }
            }
        }

        public Exception[] AllErrors
        {
            get
            {
                // ToArray returns a new array, so callers can enumerate it while other threads
                // register or clear errors.
                lock (fAllErrors)
                {
                    return fAllErrors.ToArray();
                }
            }
        }
        #endregion
        #region Public

        /// <summary>
        /// Добавляет объект в коллекцию
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="value">Значение объекта.</param>
        public void AddObject(string key, object value)
        {
            ((IDictionary)this).Add(key, value);
        }

        /// <summary>
        /// Регистрация исключения.
        /// </summary>
        public void RegisterError(Exception error)
        {
            lock (fAllErrors)
            {
                fAllErrors.Add(error);
            }
        }

        /// <summary>
        /// Очистка коллекции исключений.
        /// </summary>
        public void ClearError()
        {
            lock (fAllErrors)
            {
                fAllErrors.Clear();
            }
        }

        #endregion
        #region Overrides

        public override string ToString()
        {
            // CreationTime is formatted with the current culture.
            return string.Format("ID: \"{0}\", Created: [{1}], Status: {2}",
                ID, CreationTime, Status);
        }

        #endregion
        #region Protected

        /// <summary>
        /// Set once cleanup has run, so repeated Dispose calls do nothing.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Locks on the instance, so concurrent calls run the body once. With disposing false, as
        /// from the finalizer, managed members are left alone and the object is only marked
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing, bool immediately)
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                if (disposing)
                {
                    if (HttpSession != null)
                    {
                        // HttpSession is cleared right after Abandon, so the StateObject setter
                        // below no longer touches the HTTP session.
                        HttpSession.Abandon();
                        HttpSession = null;
                    }

                    if (StateObject != null && StateObject is IDisposable)
                    {
                        (StateObject as IDisposable).Dispose();
                        // Goes through the property setter; HttpSession is already null, so only
                        // the field is reset.
                        StateObject = null;
                    }

                    // The synchronized wrapper does not serialize enumeration, so the loop holds
                    // SyncRoot to keep writers out while disposing.
                    lock (items.SyncRoot)
                    {
                        foreach (DictionaryEntry entry in items)
                        {
                            if (entry.Value != null && entry.Value is IDisposable)
                            {
                                (entry.Value as IDisposable).Dispose();
                            }
                        }
                        // Cleared after every value is disposed, so later lookups return null
                        // instead of a disposed object.
                        items.Clear();
                    }
                }

                // Set on both paths, including the finalizer path.
                disposed = true;
            }
        }

        #endregion
        #region IDisposable

        /// <summary>
        /// Выполняет определяемые приложением задачи, 
        /// связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
        /// </summary>
        public void Dispose()
        {
            // After a full cleanup the finalizer is suppressed, so it does not run the method
            // again.
            this.Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The destructor.
        /// </summary>
        ~ServerSession()
        {
            // Passes false because other managed objects may already be finalized at this point.
            this.Dispose(false, false);
        }

        #endregion
        #region ICollectionItem

        /// <summary>
        /// Makes the session ID its key in collections built on ICollectionItem.
        /// </summary>
        string ICollectionItem.GetKey()
        {
            return ID;
        }

        #endregion
        #region IDictionary

        int ICollection.Count
        {
            get { return items.Count; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return items.IsFixedSize; }
        }

        bool IDictionary.IsReadOnly
        {
            get { return items.IsReadOnly; }
        }

        bool ICollection.IsSynchronized
        {
            get { return items.IsSynchronized; }
        }

        /// <summary>
        /// The one public dictionary member; a get on a missing key returns null, and a set adds
        /// the key or replaces its value.
        /// </summary>
        public object this[object key]
        {
            get
            {
                return items[key];
            }
            set
            {
                items[key] = value;
            }
        }

        ICollection IDictionary.Keys
        {
            get { return items.Keys; }
        }

        /// <summary>
        /// Exposes the hashtable's SyncRoot, so outside code that locks it is serialized with
        /// Dispose's enumeration.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return items.SyncRoot; }
        }

        ICollection IDictionary.Values
        {
            get { return items.Values; }
        }

        /// <summary>
        /// Hashtable.Add throws on a key that already exists; AddObject routes through here, unlike
        /// the indexer setter.
        /// </summary>
        void IDictionary.Add(object key, object value)
        {
            items.Add(key, value);
        }

        void IDictionary.Clear()
        {
            items.Clear();
        }

        bool IDictionary.Contains(object key)
        {
            return items.Contains(key);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            items.CopyTo(array, index);
        }

        /// <summary>
        /// The returned enumerator is not guarded; holding SyncRoot while enumerating keeps writers
        /// out, as Dispose does.
        /// </summary>
        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            items.Remove(key);
        }

        #endregion
    }
}
