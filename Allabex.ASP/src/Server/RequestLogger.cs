using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Web;
using System.Threading;
using Allabex.ASP.Core.MultiThreading;

namespace Allabex.ASP.Server {
	/// <summary>
	/// Представляет функционал для логгирования входящих запросов.
	/// </summary>
	public class RequestLogger {
		/// <summary>
		/// Имя файла журнала запросов по-умолчанию.
		/// </summary>
		public static readonly string defaultLogFileName = "request.log";

		#region Private Fields

		private static object syncObj = new object();
		private static ReaderWriterLockSlim _locker;

		#endregion Private Fields

		#region Public Properties

		/// <summary>
		/// Возвращает признак того, что RequestLogger инициализировался.
		/// </summary>
		public static bool Initialized {
			get; private set;
		}

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Процедура инициализации RequestLogger'а с предопределенной блокировкой.
		/// </summary>
		/// <param name="locker">Блокировщик.</param>
		/// <exception cref="System.Exception">В случае, если RequestLogger уже был инициализирован.</exception>
		public static void Initialize(ReaderWriterLockSlim locker) {
			if (!Initialized) {
				lock (RequestLogger.syncObj) {
					if (!Initialized) {
						_locker = locker;
						Initialized = true;
					} else {
						throw new Exception("RequestLogger already initialized.");
					}
				}
			} else {
				throw new Exception("RequestLogger already initialized.");
			}
		}

		/// <summary>
		/// Процедура инициализации RequestLogger'а с созданием новой блокировки.
		/// </summary>
		/// <returns>Созданный блокировщик.</returns>
		public static ReaderWriterLockSlim Initialize() {
			if (!Initialized) {
				lock (RequestLogger.syncObj) {
					if (!Initialized) {
						_locker = LockerFactory.CreateLocker();
						Initialized = true;
					}
				}
			}
			return _locker;
		}

		public static void LogRequest(HttpContext httpContext) {
			LogRequest(defaultLogFileName, httpContext);
		}

		/// <summary>
		/// Производит запись запроса в журнал.
		/// </summary>
		/// <param name="logFile">Имя файла журнала, в который осуществляется логгирование. В случае если файл не существует - происходит его добавление.</param>
		/// <param name="httpContext">Объект контекста обработки запроса.</param>
		public static void LogRequest(string logFile, HttpContext httpContext) {
			if (string.IsNullOrEmpty(logFile)) {
				throw new ArgumentException("Не задано имя файла журнала.", "logFile");
			}
			if (httpContext == null) {
				throw new ArgumentNullException("httpContext");
			}
			Initialize();
			try {
				HttpWorkerRequest workerRequest = (HttpWorkerRequest)((IServiceProvider)httpContext).GetService(typeof(HttpWorkerRequest));
				HttpRequest httpRequest = httpContext.Request;
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logFile);
				string directoryPath = Path.GetDirectoryName(path);
				using (WriteLock wl = new WriteLock(_locker)) {
					if (!Directory.Exists(directoryPath)) {
						Directory.CreateDirectory(directoryPath);
					}
					using (StreamWriter stream = new StreamWriter(path, true, Encoding.UTF8)) {
						StringBuilder strBuffer = new StringBuilder();
						strBuffer.AppendFormat("[{0:yyyy-MM-dd HH:mm:ss.fff}]", httpContext.Timestamp).AppendLine();
						strBuffer.AppendFormat("{0} {1} {2}", httpRequest.HttpMethod, httpRequest.Url.GetComponents(UriComponents.PathAndQuery, UriFormat.Unescaped), workerRequest.GetHttpVersion()).AppendLine();
						foreach (string key in httpRequest.Headers.AllKeys.OrderBy(k => k)) {
							string value = httpRequest.Headers[key];
							strBuffer.AppendFormat("{0}: {1}", key, value).AppendLine();
						}
						stream.WriteLine(strBuffer.ToString());
					}
				}
			} catch (Exception e) {
				throw new InvalidOperationException("Ошибка при логгировании запроса.", e);
			}
		}

		#endregion Public Methods
	}
}
