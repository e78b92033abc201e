namespace Allabex.ApplicationUpdate
{
    /// <summary>
    /// Источник обновления (UpdaterSettings.UpdDataSource, ConnectionStrings.DataSourceType)
    /// </summary>
    public enum UpdateSourceType
    {
        /// <summary>
        /// Сервер базы данных; значение по умолчанию в настройках обновления
        /// </summary>
        DbServer
    }
}
