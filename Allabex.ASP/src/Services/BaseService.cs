using System;
using System.Linq;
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
			// сообщения обработчика пишутся в журналы, настроенные приложением до запуска
			var configuration = NLog.LogManager.Configuration;
			if (configuration != null)
			{
				foreach (var target in configuration.AllTargets.ToList())
					configuration.LoggingRules.Add(new NLog.Config.LoggingRule(typeof(NLogLogger).FullName, NLog.LogLevel.Info, target));
				NLog.LogManager.Configuration = configuration;
			}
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
