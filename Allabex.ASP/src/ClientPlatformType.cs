namespace Allabex.ASP
{
    /// <summary>
    /// Тип платформы клиента WEB-сервиса.
    /// </summary>
    public enum ClientPlatformType
    {
        /// <summary>
        /// Default value, used until the client type is determined.
        /// </summary>
        Unknown = 0,
        Web,
        DotNET,
        Java,
    }
}
