using System;
using System.Web;
using Allabex.ASP.Logging;
using Allabex.ASP.Server;

namespace Allabex.ASP.Services
{
	/// <summary>
	/// Базовый обработчик запросов сервера приложений.
	/// </summary>
	public class BaseService : AppServiceHandler
	{
		#region Методы

		/// <summary>
		/// Помещает объект в кэш под ключом, который он содержит, и возвращает этот ключ.
		/// </summary>
		public virtual string CacheInsert(Json json)
		{
			string key = json.AsString;
			Cache.Insert(key, json);
			return key;
		}

		protected override ServerSession AllocRegisteredSession(HttpRequest request)
		{
			return SessionManager.AllocRegisteredSession();
		}

		protected override void CheckSession(ServerSession session)
		{
			SessionManager.CheckSession(session);
		}

		/// <summary>
		/// Запускает сервер приложений.
		/// </summary>
		public static void Start(HttpApplication application)
		{
			Logger.Initialize();
			Logger.LogInfo("Сервер приложений запущен.");
		}

		/// <summary>
		/// Останавливает сервер приложений.
		/// </summary>
		/// <param name="reason">Причина остановки.</param>
		public static void Stop(string reason)
		{
			Logger.LogInfo("Сервер приложений остановлен. " + reason);
			SessionManager.RegisteredSessions.Clear();
		}

		#endregion
	}
}
