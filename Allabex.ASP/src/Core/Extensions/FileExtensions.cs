#region Using directives

using System;
using System.Diagnostics;
using System.IO;

#endregion

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Helpers on FileInfo that create missing parent directories before writing or moving.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Создает файл и директории при отсутствии
        /// </summary>
        /// <param name="fileInfo">FileInfo</param>
        public static void CreateFile(this System.IO.FileInfo fileInfo)
        {
            // Directory is taken from the path alone, so this works before anything exists on
            // disk.
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            // The stream is disposed at once, so the file is left empty and unlocked. An existing
            // file is truncated to zero length.
            using (fileInfo.Create())
            {
            }
        }

        /// <summary>
        /// Переименовывает этот файл в указанное имя файла. Перед переименованием создаются директории.
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="newFileName">Новое полное имя файла, включая его путь</param>
        public static void RenameTo(this System.IO.FileInfo fileInfo, string newFileName)
        {
            // Only the target's parent directory is created. MoveTo still throws if the target
            // file already exists.
            System.IO.FileInfo newFileInfo = new FileInfo(newFileName);
            if (!newFileInfo.Directory.Exists)
            {
                newFileInfo.Directory.Create();
            }
            fileInfo.MoveTo(newFileName);
        }

        /// <summary>
        /// Возвращает MD5-хэш файла в виде строки из 32-х шестнадцатеричных символов
        /// </summary>
        /// <param name="fileInfo">FileInfo</param>
        /// <returns>128-битная строка, которая представляет содержимое файла</returns>
        public static string CalcMD5Hash(this System.IO.FileInfo fileInfo)
        {
            // The true argument is passed so that the stream opened here gets disposed.
            return StreamExtensions.CalcMD5Hash(File.OpenRead(fileInfo.FullName), true);
        }

        /// <summary>
        /// Открывает файл в редакторе Notepad
        /// </summary>
        /// <param name="fileInfo">FileInfo</param>
        public static void OpenFileToNotepad(this System.IO.FileInfo fileInfo)
        {
      try
      {
        // The path is quoted so that paths with spaces reach the editor as one argument.
        string args = string.Format("\"{0}\"", fileInfo.FullName);
        var start = new ProcessStartInfo("notepad.exe", args);
        Process.Start(start);
      }
      catch (Exception error)
      {
        // Failures are rethrown with the original exception kept as the inner exception.
        throw new Exception("Ошибка при открытии файла в редакторе.", error);
      }
        }
    }
}
