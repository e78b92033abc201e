/*
 * Describes one stream to send to the server, with its form field name, file name, content type
 * and the byte window to read. The path and FileInfo constructors open the file read-only and pass
 * it to the stream constructor. That constructor records the seekable position and size and picks
 * a file name and MIME type. Stream is excluded from JSON, so serialized output carries only the
 * descriptive fields and the window. Dispose closes the stream, including one the caller passed
 * in.
 */
using Allabex.ASP.Mime;
using System;
using System.Web;
using System.IO;
using System.Web.UI;
using Newtonsoft.Json;

namespace Allabex.ASP.IO
{
  /// <summary>
  /// Представляет файл для последующей загрузки на сервер.
  /// </summary>
  [Serializable]
  public class UploadingFile : IDisposable
  {
    /// <summary>
    /// These are kept in fields so that Offset and Length stay readable for streams that cannot
    /// seek, where both remain 0.
    /// </summary>
    private long fOffset;
    private long fLength;

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingFile"/> для указанного файла.
    /// </summary>
    /// <param name="filePath">Полные путь к файлу для загрузки на сервер.</param>
    public UploadingFile(string filePath)
      : this(new FileInfo(filePath))
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingFile"/> для указанного файла.
    /// </summary>
    /// <param name="file">Объект типа <see cref="FileInfo"/>, представляющий собой путь к загружаемому файлу на сервер.</param>
    public UploadingFile(FileInfo file)
      : this(file.OpenRead())
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingFile"/> для указанного потока.
    /// </summary>
    /// <param name="stream">Поток данных для загрузки на сервер.</param>
    public UploadingFile(Stream stream)
      : this(stream, null)
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingFile"/> для указанного потока.
    /// </summary>
    /// <param name="stream">Поток данных для загрузки на сервер.</param>
    /// <param name="fileName">Имя файла для создания на сервере.</param>
    public UploadingFile(Stream stream, string fileName)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }

      Stream = stream;

      // For a seekable stream the window starts at the current position, not at 0, and Length is
      // what is left from there. A stream already advanced to byte 100 of 1000 therefore gets
      // Offset 100 and Length 900.
      if (stream.CanSeek)
      {
        fOffset = stream.Position;
        fLength = stream.Length - stream.Position;
      }

      if (string.IsNullOrEmpty(fileName))
      {
        // When no name is given, reflection looks for a public Name property, which FileStream
        // has. Its full path is cut down to the file name, so C:\data\report.pdf becomes
        // report.pdf.
        var prop = stream.GetType().GetProperty("Name");
        if (prop != null)
        {
          FileName = Path.GetFileName((string)prop.GetValue(stream, null));
          ContentType = MimeTypes.FindByFileExt(FileName);
          // When MimeTypes finds no type for the extension, application/octet-stream is used; the
          // same fallback applies to a file name passed in by the caller.
          if (string.IsNullOrEmpty(ContentType))
          {
            ContentType = "application/octet-stream";
          }
        }
        else
        {
          // Streams without a Name property get a name from Path.GetRandomFileName, and no MIME
          // lookup is tried for them.
          FileName = Path.GetRandomFileName();
          ContentType = "application/octet-stream";
        }
      }
      else
      {
        FileName = fileName;
        ContentType = MimeTypes.FindByFileExt(FileName);
        if (string.IsNullOrEmpty(ContentType))
        {
          ContentType = "application/octet-stream";
        }
      }
    }

    /// <summary>
    /// Возвращает или задает имя параметра формы, соответствующего файлу.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Возвращает или задает отдельное имя файла с клиента, на сервере.
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// Возвращает или задает тип данных загружаемого файла.
    /// </summary>
    public string ContentType { get; set; }

    /// <summary>
    /// Возвращает или задает поток данных, из которого осуществляется загрузка на сервер.
    /// </summary>
    [JsonIgnore]
    public Stream Stream { get; set; }

    /// <summary>
    /// Возвращает или задает начальную позицию потока, с которой будет считываться байты.
    /// </summary>
    public long Offset 
    {
      get { return fOffset; }
      // Setting Offset also moves a seekable stream to that position, so reading starts there; for
      // other streams only the stored value changes.
      set
      {
        fOffset = value;
        if (Stream != null && Stream.CanSeek)
        {
          Stream.Position = value;
        }
      }
    }

    /// <summary>
    /// Возвращает или задает количество байтов, считываемых потоком начиная с <see cref="UploadingFile.Offset"/>.
    /// </summary>
    public long Length
    {
      get { return fLength; }
      // Only the window changes; the request sends this many bytes of a seekable stream, and the
      // stream itself is left as it is.
      set
      { 
        fLength = value;
      }
    }

    /// <summary>
    /// Освобождает неуправляемые ресурсы, используемые UploadFile.
    /// </summary>
    public void Dispose()
    {
      // Close is called on the stream whether it was opened here or supplied by the caller.
      if (Stream != null)
      {
        Stream.Close();
      }
    }
  }
}
