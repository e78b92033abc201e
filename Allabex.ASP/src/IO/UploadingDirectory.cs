/*
 * Collects the files directly inside one folder for sending to the server, wrapping each as an
 * UploadingFile. Subfolders are not scanned, because GetFiles is called without a search option.
 * Every file is opened for reading during construction and stays open until Dispose closes them
 * all.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Allabex.ASP.IO
{
  /// <summary>
  /// Представляет структурированный набор папок и файлов для последующей загрузки на сервер.
  /// </summary>
  [Serializable]
  public class UploadingDirectory : IDisposable
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingDirectory"/> для указанного каталога.
    /// </summary>
    /// <param name="dirPath">Полное имя каталога для загрузки на сервер.</param>
    public UploadingDirectory(string dirPath)
      : this(new DirectoryInfo(dirPath))
    {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="UploadingDirectory"/> для указанного каталога.
    /// </summary>
    /// <param name="dir">Объект типа <see cref="DirectoryInfo"/>, представляющий собой путь к загружаемому каталогу на сервер.</param>
    public UploadingDirectory(DirectoryInfo dir)
    {
      // A null folder throws ArgumentNullException, and a missing one throws
      // DirectoryNotFoundException naming only the folder, not its full path.
      if (dir != null)
      {
        if (dir.Exists)
        {
          // Files is created only for an existing folder, so an empty folder yields an empty list,
          // never null.
          Files = new List<UploadingFile>();

          foreach (var file in dir.GetFiles())
          {
            Files.Add(new UploadingFile(file));
          }
        }
        else
        {
          throw new DirectoryNotFoundException(
            string.Format("Каталог \"{0}\" для загрузки на сервер не найден.", dir.Name));
        }
      }
      else
      {
        throw new ArgumentNullException("dir");
      }
    }

    /// <summary>
    /// Возвращает <see cref="UploadingFile"/> загружаемые на сервер или заполняемые с сервера.
    /// </summary>
    public List<UploadingFile> Files { get; private set; }

    /// <summary>
    /// Освобождает неуправляемые ресурсы, используемые UploadContext.
    /// </summary>
    public void Dispose()
    {
      // Closes the stream of each file in list order.
      foreach (var file in Files)
      {
        file.Dispose();
      }
    }
  }
}
