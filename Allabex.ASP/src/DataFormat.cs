using System.Web;

namespace Allabex.ASP
{
    /// <summary>
    /// Формат данных обмена с сервисом.
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Формат данных JSON.
        /// </summary>
        Json = 0,

        /// <summary>
        /// Бинарный формат данных.
        /// </summary>
        Binary = 1,
    }
}
