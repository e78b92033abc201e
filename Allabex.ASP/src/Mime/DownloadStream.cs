using System.IO;
using Allabex.ASP.Core.IO;

namespace Allabex.ASP.Mime
{
    /// <summary>
    /// Поток данных результата метода, который сервер всегда отдает как файл для сохранения.
    /// </summary>
    public class DownloadStream : ProgressStream
    {
        /// <param name="stream">Поток данных; закрывается вместе с объектом.</param>
        /// <param name="name">Имя файла.</param>
        public DownloadStream(Stream stream, string name)
            : base(stream, false)
        {
            Name = name;
        }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string Name { get; private set; }
    }
}
