namespace Allabex.ASP
{
    /// <summary>
    /// Ключи параметров запроса веб-службы
    /// </summary>
    public static class RequestParamsNames
    {
        /// <summary>
        /// Имя метода веб-сервиса
        /// </summary>
        public static readonly string ENDPOINT = "app.ashx";
        /// <summary>
        /// Имя метода веб-сервиса
        /// </summary>
        public static readonly string ENDPOINT_DEV = "app_dev.ashx";
        /// <summary>
        /// Ключ идентификатора сессии
        /// </summary>
        public static readonly string SESSION = "session";
        /// <summary>
        /// Ключ формата ответа
        /// </summary>
        public static readonly string FORMAT = "format";
        /// <summary>
        /// Ключ имени выполняемого метода сервиса
        /// </summary>
        public static readonly string METHOD = "method";
        /// <summary>
        /// Ключ имени класса объекта сервиса
        /// </summary>
        public static readonly string CLASS = "class";
        /// <summary>
        /// Ключ состояния сжатия запроса
        /// </summary>
        public static readonly string ZIP = "zip";
        /// <summary>
        /// Ключ режима отладки
        /// </summary>
        public static readonly string DEBUG = "debug";
        /// <summary>
        /// Ключ тестового запроса
        /// </summary>
        public static readonly string TEST = "test";
    }
}
