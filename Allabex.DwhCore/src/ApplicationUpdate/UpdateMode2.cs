namespace Allabex.ApplicationUpdate
{
    /// <summary>
    /// Режим автоматического обновления (UpdaterSettings.UpdServiceMode)
    /// </summary>
    public enum UpdateMode2
    {
        /// <summary>
        /// При запуске приложения; значение по умолчанию в настройках обновления
        /// </summary>
        OnStartup
    }
}
