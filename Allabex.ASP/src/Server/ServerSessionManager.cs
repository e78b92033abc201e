using System;
using System.Threading;
using System.Web;

namespace Allabex.ASP.Server {
	/// <summary>
	/// Представляет исключение, возникающее при работе с сессией.
	/// </summary>
	[Serializable]
	public class SessionException : Exception {

		#region Constructors

		public SessionException() { }
		public SessionException(string message) : base(message) { }
		public SessionException(string message, Exception inner) : base(message, inner) { }
		protected SessionException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		#endregion Constructors
	}

	/// <summary>
	/// Представляет потокобезопасную коллекцию сессий.
	/// </summary>
	public class SessionCollection : Core.Collections.ThreadSafeStringIgnoreCaseKeyedCollection<ServerSession> {
		
		#region Public Methods

		public new void Clear() {
			foreach (var session in this) {
				session.Dispose();
			}
			base.Clear();
		}

		#endregion Public Methods
	}

    /// <summary>
    /// Представляет методы для управления сессиями экземпляра сервера приложений.
    /// </summary>
    public static class SessionManager {
        #region Private Fields

        private static SessionCollection m_Sessions;

        #endregion Private Fields

        #region Public Propertes

        /// <summary>
        /// Возвращает коллекцию зарегистрированных сессий.
        /// </summary>
        public static SessionCollection RegisteredSessions {
            get {
                if (m_Sessions == null) {
                    Interlocked.CompareExchange(ref m_Sessions, new SessionCollection(), null);
                }
                return m_Sessions;
            }
        }

        /// <summary>
        /// Возвращает зарегистрированную сессию для текущего контекста выполнения.
        /// </summary>
        public static ServerSession CurrentSession {
			get { return ExecutionContext.Current.Session; }
			private set { ExecutionContext.Current.Session = value; }
        }

        #endregion Public Propertes

        #region Public Methods

        /// <summary>
        /// Регистрирует текущую сессию.
        /// </summary>
        public static ServerSession RegisterSession() {
            return RegisterSession(null, null);
        }
        /// <summary>
        /// Регистрирует текущую сессию.
        /// </summary>
        /// <param name="sessionID">Пользовательский идентификатор сессии.</param>
        public static ServerSession RegisterSession(string sessionID) {
            return RegisterSession(null, sessionID);
        }
        /// <summary>
        /// Регистрирует текущую сессию.
        /// </summary>
        /// <param name="sessionObject">Объект сессии.</param>
        public static ServerSession RegisterSession(object sessionObject) {
            return RegisterSession(sessionObject, null);
        }
        /// <summary>
        /// Регистрирует текущую сессию.
        /// </summary>
        /// <param name="sessionObject">Объект сессии.</param>
        /// <param name="sessionID">Пользовательский идентификатор сессии.</param>
        public static ServerSession RegisterSession(object sessionObject, string sessionID) {
            var httpSession = ExecutionContext.Current.HttpSession;
            var httpRequest = ExecutionContext.Current.HttpRequest;
            ServerSession serverSession = new ServerSession(httpSession, sessionID);
            serverSession.IsNew = true;
            serverSession.UserBrowser = httpRequest.Browser;
            serverSession.UserIdentity = httpRequest.LogonUserIdentity;
            serverSession.UserHostName = httpRequest.UserHostName;
            serverSession.UserHostAddress = httpRequest.UserHostAddress;
            serverSession.UserAgent = httpRequest.UserAgent;
            serverSession.UserClientType = ExecutionContext.Current.ClientType;
            serverSession.StateObject = sessionObject;
            RegisteredSessions.Add(serverSession);
            CurrentSession = serverSession;
            return serverSession;
        }

        /// <summary>
        /// Регистрирует объект в коллекции объектов состояний для текущей сессии.
        /// </summary>
        public static void AddSessionObject(string key, object value) {
            CurrentSession.AddObject(key, value);
        }

        /// <summary>
        /// Возвращает зарегистрированную сессию по заданному идентификатору в строке запроса.
        /// </summary>
        public static ServerSession AllocRegisteredSession() {
            var httpSession = ExecutionContext.Current.HttpSession;
            var httpRequest = ExecutionContext.Current.HttpRequest;
            ServerSession serverSession = null;
            string sessionID = httpRequest.QueryString[RequestParamsNames.SESSION];
            if (string.IsNullOrEmpty(sessionID)) {
                if (httpSession != null) {
                    sessionID = httpSession.SessionID;
                    serverSession = RegisteredSessions[sessionID];
                    if (httpSession.IsNewSession && serverSession != null) {
                        serverSession.Status = SessionStatus.Expired;
                    }
                }
            } else {
                serverSession = RegisteredSessions[sessionID];
            }
            if (serverSession != null) {
                serverSession.LastAccessTime = DateTime.Now;
                serverSession.IsNew = false;
            }
            return serverSession;
        }

        /// <summary>
        /// Проверяет состояние переданной сессии.
        /// </summary>
        /// <param name="session">Сессия.</param>
        public static void CheckSession(ServerSession session) {
			if (session != null) {
				if (session.Status == SessionStatus.Expired) {
					throw new SessionException("Время жизни сессии истекло.");
				} else {
					if (session.Status == SessionStatus.Closed) {
						throw new SessionException("Сессия закрыта.");
					}
				}
			}
        }

        /// <summary>
        /// Удаляет сессию текущего контекста выполнения.
        /// </summary>
        public static void DeleteCurrentSession() {
            if (CurrentSession != null) {
                DeleteSession(CurrentSession.ID);
            }
			CurrentSession = null;
        }

        /// <summary>
        /// Удаляет сессию по заданному идентификатору.
        /// </summary>
        /// <param name="sessionID">Идентификатор удаляемой сессии.</param>
        public static void DeleteSession(string sessionID) {
			var session = RegisteredSessions[sessionID];
			if (session != null) {
                RegisteredSessions.Remove(session.ID);
				session.Dispose();
			}
        }

		#endregion Public Methods
	}
}
