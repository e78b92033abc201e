using System;
using System.Web;
using System.Text;

namespace Allabex.ASP
{
    /// <summary>
    /// Стандартные заголовки HTTP-протокола версии 1.1.
    /// </summary>
    public static class HttpHeader
    {
        /// <summary>
        /// Данные бинарные.
        /// </summary>
        public const string BINARY = "binary";

        /// <summary>
        /// Данные Multipart/form-data.
        /// </summary>
        public const string FORM_DATA = "form-data";

        /// <summary>
        /// Данные в байтах.
        /// </summary>
        public const string BYTES = "bytes";

        /// <summary>
        /// Данные без форматирования.
        /// </summary>
        public const string NONE = "none";

        /// <summary>
        /// Разделитель частей сообщения.
        /// </summary>
        public const string BOUNDARY = "boundary";

        /// <summary>
        /// Поддерживаемые методы сжатия.
        /// </summary>
        public const string ACCEPT_ENCODING = "Accept-Encoding";

        /// <summary>
        /// Принятый диапазон ответа.
        /// </summary>
        public const string ACCEPT_RANGES = "Accept-Ranges";

        /// <summary>
        /// Управление кэшированием.
        /// </summary>
        public const string CACHE_CONTROL = "Cache-Control";

        /// <summary>
        /// Механизм кодирования тела сообщения.        
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING = "Content-Transfer-Encoding";

        /// <summary>
        /// Тип содержимого.
        /// </summary>
        public const string CONTENT_TYPE = "Content-Type";

        /// <summary>
        /// Диапазон содержимого.
        /// </summary>
        public const string CONTENT_RANGE = "Content-Range";

        /// <summary>
        /// Длина тела сообщения.
        /// </summary>
        public const string CONTENT_LENGTH = "Content-Length";

        /// <summary>
        /// Отображения содержимого и назначения.
        /// </summary>
        public const string CONTENT_DISPOSITION = "Content-Disposition";

        /// <summary>
        /// Метод сжатия. 
        /// </summary>
        public const string CONTENT_ENCODING = "Content-Encoding";

        /// <summary>
        /// Эффективный идентификатор версии документа.
        /// </summary>
        public const string ENTITY_TAG = "ETag";

        /// <summary>
        /// Дата и время последней модификации.
        /// </summary>
        public const string LAST_MODIFIED = "Last-Modified";

        /// <summary>
        /// Зыполняемый диапазон.        
        /// </summary>
        public const string RANGE = "Range";

        /// <summary>
        /// Makes a Range request conditional: the range applies only if the given validator still
        /// matches, otherwise the whole document is sent.
        /// </summary>
        public const string IF_RANGE = "If-Range";

        /// <summary>
        /// Проверка соответствия документа.
        /// </summary>
        public const string IF_MATCH = "If-Match";

        /// <summary>
        /// Проверка несоответствия документа.
        /// </summary>
        public const string IF_NONE_MATCH = "If-None-Match";

        /// <summary>
        /// Проверка по дате с момента последней модификации.
        /// </summary>
        public const string IF_MODIFIED_SINCE = "If-Modified-Since";

        /// <summary>
        /// Проверка модификации документа после указанного момента.
        /// </summary>
        public const string IF_UNMODIFIED_SINCE = "If-Unmodified-Since";

        /// <summary>
        /// Проверка на неизменность документа со времени последней модификации.
        /// </summary>
        public const string UNLESS_MODIFIED_SINCE = "Unless-Modified-Since";
    }
}
