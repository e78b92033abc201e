/*
 * Defines the attribute that gives a settings class a display name, the static holder for the
 * shared settings objects, and the container for command-line start parameters. CoreSettings
 * builds one AppCoreSettings, one UserUISettings and one AppParameters in its static constructor.
 * Every caller then works on those same instances.
 */
namespace Allabex.DwhCore.Configuration {
	using System;
	using System.Configuration;


	/// <summary>
	/// Таблица свойств переопределенная для отображения понятных свойств в PropertyGrid.
	/// </summary>
	[global::System.AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class SettingsInfoAttribute : global::System.Attribute 
	 {
		/// <summary>
		/// Set only by the constructor and never changed afterwards, so the name is fixed for each
		/// decorated class.
		/// </summary>
		private string displayName;
		/// <summary>
		/// Наименование пользовательских настроек.
		/// </summary>
		public string DisplayName
		 {
			get { return displayName; }
		 }

		/// <param name="displayName">Наименование пользовательских настроек.</param>
		public SettingsInfoAttribute(string displayName)
		 {
			this.displayName = displayName;
		 }
	 }

	/// <summary>
	/// Таблица параметров приложения, карта классов доступа к различным типам свойств.
	/// </summary>
	public static class CoreSettings
	{
		/// <summary>
		/// Assigned once in the static constructor and exposed without a setter. The instance can't
		/// be replaced, only its settings changed.
		/// </summary>
		static AppCoreSettings app;
		static UserUISettings UISettings;

		/// <summary>
		/// Общие настроек приложения, которые могут быть изменены пользователем.
		/// </summary>
		public static AppCoreSettings App
		{
			get { return app; }
		}
		/// <summary>
		/// Настройки интерфейса пользователя, которые могут быть изменены.
		/// </summary>
		public static UserUISettings UI
		{
			get { return UISettings; }
		}
		/// <summary>
		/// Параметры, переданные приложению через командную строку.
		/// Эти параметры не сохраняются.
		/// </summary>
		public static AppParameters Parameters { get; private set; }

		/// <summary>
		/// Инициализация настроек.
		/// </summary>
		static CoreSettings()
		{
			// The runtime runs this constructor once, before any member of CoreSettings is first
			// used, so App, UI and Parameters are never null when read.
			app=new AppCoreSettings();
			UISettings=new UserUISettings();
			// Starts with both flags false and both strings null. Startup code fills the fields in
			// place on this instance, because the property setter is private.
			Parameters=new AppParameters();
		}
	}

	/// <summary>
	/// Параметры, полученные приложением через командную строку.
	/// </summary>
	public class AppParameters 
	{
		/// <summary>
		/// В случае установки, приложение не будет запускать никаких проверок, кроме лицензии.
		/// </summary>
		public bool IsDebug;

		/// <summary>
		/// Запуск окна подключения без возможности редактирования настроек подключения.
		/// </summary>
		public bool IsAutoRun;

		/// <summary>
		/// Имя пользователя для переопределения последнего подключения при запуске окна подключения.
		/// </summary>
		public string InitialUserName;

		/// <summary>
		/// Пароль пользователя для переопределения последнего подключения при запуске окна подключения.
		/// </summary>
		public string InitialPassword;
	}

}
