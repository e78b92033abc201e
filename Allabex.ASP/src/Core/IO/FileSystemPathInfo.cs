#region Using directives

using System;
using System.IO;
using System.Linq;
using Allabex.ASP.Core.Extensions;

#endregion

namespace Allabex.ASP.Core.IO
{
    /// <summary>
    /// A file or directory path with cached existence, kind and size. The values are captured by
    /// Refresh and go stale until it is called again.
    /// </summary>
    [Serializable]
    public class FileSystemPathInfo
    {
        // protected - чтоб не создавался напрямую
        protected FileSystemPathInfo() { }

        public FileSystemPathInfo(string path)
        {
            // Combine with an empty first part returns path unchanged, and a null path throws.
            this.FullPath = Path.Combine("", path);
            Refresh();
        }

        public FileSystemPathInfo(FileInfo fileInfo) : this(fileInfo.FullName) { }

        public FileSystemPathInfo(DirectoryInfo dirInfo) : this(dirInfo.FullName) { }

        /// <summary>
        /// Полное имя директории или файла
        /// </summary>
        public string FullPath { get; protected internal set; }

        /// <summary>
        /// Имя директории или файла с расширением
        /// </summary>
        public string Name { get { return Path.GetFileName(this.FullPath); } }

        public bool Exists { get; protected internal set; }

        public bool IsFile { get; protected internal set; }

        public bool IsDirectory { get; protected internal set; }


        /// <summary>
        /// Класс информации о файле
        /// Предоставляет его свойства и методы для создания, копирования, перемещения и открытия файлов,
        /// а также помогает в создании объектов FileStream
        /// </summary>
        public System.IO.FileInfo FileInfo { get; protected internal set; }

        /// <summary>
        /// Класс информации о директории
        /// Предоставляет его свойства и методы для создания, перемещения и перечисления
        /// подкаталогов и директорий
        /// </summary>
        public System.IO.DirectoryInfo DirectoryInfo { get; protected internal set; }

        public FileAttributes Attributes
        {
            get
            {
                // Returns default(FileAttributes), which is 0, when neither a file nor a directory
                // exists.
                if (FileInfo.Exists) { return FileInfo.Attributes; }
                  if (DirectoryInfo.Exists) { return DirectoryInfo.Attributes; }
                  return default(FileAttributes);
            }
            set
            {
                // Exists comes from the last Refresh, while FileInfo.Exists may reflect the disk
                // now, so the two can disagree.
                if (!Exists) { throw new Exception("Path not exist: \"{0}\".".FormatText(FullPath)); }
                if (FileInfo.Exists)
                {
                    FileInfo.Attributes = value;
                    return;
                }
                if (DirectoryInfo.Exists)
                {
                    DirectoryInfo.Attributes = value;
                }
            }
        }

        /// <summary>
        /// Получает или задает время создания текущего объекта FileSystemInfo.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                if (FileInfo.Exists) { return FileInfo.CreationTime; }
                if (DirectoryInfo.Exists) { return DirectoryInfo.CreationTime; }
                // DateTime.MinValue marks a missing path.
                return DateTime.MinValue;
            }
            set
            {
                if (!Exists) { throw new Exception("Path not exist: \"{0}\".".FormatText(FullPath)); }
                if (FileInfo.Exists)
                {
                    FileInfo.CreationTime = value;
                    return;
                }
                if (DirectoryInfo.Exists)
                {
                    DirectoryInfo.CreationTime = value;
                }
            }
        }

        /// <summary>
        /// Получает размер файла или директории
        /// </summary>
        public long Size { get; protected internal set; }

        /// <summary>
        /// Вызывает процедуры обновления информации о файле или директории
        /// </summary>
        public void Refresh()
        {
            // Exists, IsFile, IsDirectory and Size start from false and 0, so a deleted or
            // replaced path does not keep the values of the last call.
            FileInfo = new FileInfo(FullPath);
            DirectoryInfo = new DirectoryInfo(FullPath);
            Exists = IsFile = IsDirectory = false;
            Size = 0;

            if (FileInfo.Exists || DirectoryInfo.Exists)
            {
                Exists = true;
            }

            if (FileInfo.Exists)
            {
                IsFile = true;
                Size = FileInfo.Length;
                return;
            }

            if (DirectoryInfo.Exists)
            {
                IsDirectory = true;
                // Sums the lengths of all files in every subdirectory. This can be slow on large
                // trees and throws on folders it cannot read.
                Size = DirectoryInfo.GetFiles("*.*", SearchOption.AllDirectories).Sum(fi => fi.Length);
            }
        }

        /// <summary>
        /// Удаляет файл или директорию
        /// </summary>
        public void Delete()
        {
            if (!Exists) { throw new Exception("Path not exist: \"{0}\".".FormatText(FullPath)); }
            // Refreshed so that the check below sees the disk now, not the time of construction.
            FileInfo.Refresh();
            DirectoryInfo.Refresh();

            if (FileInfo.Exists)
            {
                FileInfo.Delete();
                return;
            }

            if (DirectoryInfo.Exists)
            {
                // The true argument deletes recursively, including everything inside the
                // directory.
                DirectoryInfo.Delete(true);
            }
        }

        /// <summary>
        /// The hash ignores case as Equals does, so two paths that differ only by case hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(FullPath);
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj)) { return true; }
            if (obj == null) { return false; }
            if (!(obj is FileSystemPathInfo)) { return false; }
            var fileSysObj = (FileSystemPathInfo)obj;
            return this.FullPath.Equals(fileSysObj.FullPath, StringComparison.CurrentCultureIgnoreCase);
        }

        public override string ToString()
        {
            return FullPath;
        }
    }
}
