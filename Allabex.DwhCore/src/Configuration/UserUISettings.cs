/*
 * Holds the user's interface options, currently the toolbar icon size, saved through the standard
 * local file settings provider.
 */
using System.Configuration;


namespace Allabex.DwhCore.Configuration
{
	/// <summary>
	/// Таблица настроек интерфейса.
	/// </summary>
	[SettingsProvider(typeof(LocalFileSettingsProvider))]
	[SettingsInfo("Настройки сервиса обновления")]
	public class UserUISettings : ApplicationSettingsBase {

		/// <summary>
		/// Defaults to false. The value is stored under the key ShowLargeToolbarIcons, which must
		/// stay equal to the property name for the indexer to find it.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.ComponentModel.Category("Пользовательские настройки интерфейса")]
		[global::System.ComponentModel.Description("Отображать крупные значки")]
		[DefaultSettingValueAttribute("false")]
		[global::System.ComponentModel.DisplayName("Отображать крупные значки")]
		[global::System.ComponentModel.Browsable(true)]
		[global::System.ComponentModel.TypeConverter(typeof(BoolTypeConverter))]
		public bool ShowLargeToolbarIcons {
			get { return ((bool)(this["ShowLargeToolbarIcons"])); }
			set { this["ShowLargeToolbarIcons"] = value; }
		 }
	 }

}
