using System.Web;

namespace Allabex.ASP
{
    /// <summary>
    /// Типы HTTP-запросов, поддерживаемыми сервером.
    /// </summary>
    public static class HttpMethod
    {
        /// <summary>
        /// Используется для отправки параметров запроса через URL.
        /// </summary>
        public const string GET = "GET";

        /// <summary>
        /// Поддерживает отправку данных в теле HTTP-запроса.
        /// </summary>
        public const string POST = "POST";
    }
}
