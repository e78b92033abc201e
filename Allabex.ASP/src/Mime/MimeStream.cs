using System.IO;
using Allabex.ASP.Core.IO;

namespace Allabex.ASP.Mime
{
    /// <summary>
    /// Поток данных результата метода с именем файла: сервер отдает его с MIME-типом по
    /// расширению имени или, при <see cref="SaveAsFile"/>, как вложение для сохранения.
    /// </summary>
    public class MimeStream : ProgressStream
    {
        /// <param name="stream">Поток данных; закрывается вместе с объектом.</param>
        /// <param name="name">Имя файла.</param>
        /// <param name="saveAsFile">Отдать как файл для сохранения.</param>
        public MimeStream(Stream stream, string name, bool saveAsFile)
            : base(stream, false)
        {
            Name = name;
            SaveAsFile = saveAsFile;
        }

        /// <summary>
        /// Имя файла.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Отдать клиенту как файл для сохранения (Content-Disposition: attachment).
        /// </summary>
        public bool SaveAsFile { get; private set; }
    }
}
