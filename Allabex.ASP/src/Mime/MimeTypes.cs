using System.Web;

namespace Allabex.ASP.Mime
{
    /// <summary>
    /// MIME-типы файлов.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// Возвращает MIME-тип по расширению файла: имя или путь файла, либо само расширение
        /// (".pdf" или "pdf"). Для неизвестного расширения - "application/octet-stream".
        /// </summary>
        public static string FindByFileExt(string fileExt)
        {
            if (fileExt.IndexOf('.') < 0)
                fileExt = "." + fileExt;

            return MimeMapping.GetMimeMapping(fileExt);
        }
    }
}
