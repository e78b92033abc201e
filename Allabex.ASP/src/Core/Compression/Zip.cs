using System;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using Allabex.ASP.Core.Extensions;
using System.Text;

namespace Allabex.ASP.Core.Compression
{
    public class Zip
    {
        #region GZip compression

        /// <summary>
        /// Сжатие строковых данных.
        /// </summary>
        /// <param name="str">Строковые данные.</param>
        /// <returns>Сжатые данные.</returns>
        public static byte[] Pack(string str)
        {
            if (str == null)
                return null;
            var data = Encoding.UTF8.GetBytes(str);
            return Pack(data);
        }

        /// <summary>
        /// Сжатие бинарных данных.
        /// </summary>
        /// <param name="data">Несжатые данные.</param>
        /// <returns>Сжатые данные.</returns>
        public static byte[] Pack(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                Pack(data, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Сжатие потока от исходного потока <paramref name="fromStream"/> в конечный <paramref name="toStream"/>.
        /// </summary>
        /// <param name="fromStream">Исходный поток не сжатых данных.</param>
        /// <param name="toStream">Конечный поток сжатых данных.</param>
        public static void Pack(Stream fromStream, Stream toStream)
        {
            Pack(fromStream.ToByteArray(), toStream);
        }

        /// <summary>
        /// Сжатие бинарных данных.
        /// </summary>
        /// <param name="data">Несжатые данные.</param>
        /// <param name="toStream">Конечный поток сжатых данных.</param>
        public static void Pack(byte[] data, Stream toStream)
        {
            using (var ziper = new GZipStream(toStream, CompressionMode.Compress, true))
            {
                ziper.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Распаковка бинарных данных.
        /// </summary>
        /// <param name="data">Сжатые данные.</param>
        /// <returns>Несжатые данные.</returns>
        public static byte[] Unpack(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                return Unpack(ms);
            }
        }
        /// <summary>
        /// Распаковка бинарных данных из потока <paramref name="fromStream"/>.
        /// </summary>
        /// <param name="fromStream">Поток сжатых данных.</param>
        /// <returns>Несжатые данные.</returns>
        public static byte[] Unpack(Stream fromStream)
        {
            using (var ms = new MemoryStream())
            {
                Unpack(fromStream, ms);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Распаковка потоков данных от исходного потока <paramref name="fromStream"/> в конечный <paramref name="toStream"/>.
        /// </summary>
        /// <param name="fromStream">Исходный поток сжатых данных.</param>
        /// <param name="toStream">Конечный поток не сжатых данных.</param>
        public static void Unpack(Stream fromStream, Stream toStream)
        {
            using (GZipStream unziper = new GZipStream(fromStream, CompressionMode.Decompress, true))
            {
                StreamExtensions.CopyTo(unziper, toStream);
            }
        }

        #endregion

        #region SharpZipLib (zip - архиватор)

        /// <summary>
        /// Распаковка архива из файла <paramref name="zipFilePath"/> в каталог <paramref name="outDir"/>.
        /// </summary>
        /// <param name="zipFilePath">Путь к файлу архива.</param>
        /// <param name="outDir">Каталог в который разархивировать.</param>
        public static void UnpackArchive(string zipFilePath, string outDir)
        {
            using (FileStream fileStreamIn = File.OpenRead(zipFilePath))
            {
                UnpackArchive(fileStreamIn, outDir);
            }
        }
        /// <summary>
        /// Распаковка архива из потока данных <paramref name="inputStream"/> в каталог <paramref name="outDir"/>.
        /// </summary>
        /// <param name="inputStream">Входной поток данных.</param>
        /// <param name="outDir">Каталог в который разархивировать.</param>
        public static void UnpackArchive(Stream inputStream, string outDir)
        {
            try
            {
                using (var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(inputStream))
                {
                    foreach (ZipEntry entry in zipFile)
                    {
                        try
                        {
                            if (entry.IsDirectory)
                            {
                                var dir = GetEntryPath(outDir, entry.Name);
                                var directoryInfo = new DirectoryInfo(dir);
                                if (directoryInfo.Exists == false)
                                {
                                    directoryInfo.Create();
                                    directoryInfo.Refresh();
                                }
                                if ((entry.ExternalFileAttributes & (int)FileAttributes.ReadOnly) == (int)FileAttributes.ReadOnly)
                                {
                                    directoryInfo.Attributes = directoryInfo.Attributes | FileAttributes.ReadOnly;
                                }
                                if ((entry.ExternalFileAttributes & (int)FileAttributes.Hidden) == (int)FileAttributes.Hidden)
                                {
                                    directoryInfo.Attributes = directoryInfo.Attributes | FileAttributes.Hidden;
                                }
                            }
                            else if (entry.IsFile)
                            {
                                var file = GetEntryPath(outDir, entry.Name);
                                var fileInfo = new FileInfo(file);
                                if (fileInfo.Exists)
                                {
                                    fileInfo.Attributes = FileAttributes.Normal;
                                }
                                var dir = Path.GetDirectoryName(file);
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }
                                using (Stream reader = zipFile.GetInputStream(entry))
                                {
                                    var data = new byte[entry.Size];
                                    var offset = 0;
                                    while (offset < data.Length)
                                    {
                                        var read = reader.Read(data, offset, data.Length - offset);
                                        if (read <= 0)
                                            break;
                                        offset += read;
                                    }
                                    File.WriteAllBytes(file, data);
                                    fileInfo.Refresh();
                                    if ((entry.ExternalFileAttributes & (int)FileAttributes.ReadOnly) == (int)FileAttributes.ReadOnly)
                                    {
                                        fileInfo.Attributes = fileInfo.Attributes | FileAttributes.ReadOnly;
                                    }
                                    if ((entry.ExternalFileAttributes & (int)FileAttributes.Hidden) == (int)FileAttributes.Hidden)
                                    {
                                        fileInfo.Attributes = fileInfo.Attributes | FileAttributes.Hidden;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format(@"Ошибка при извлечении из архива ""{0}"".", entry.Name), e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(string.Format(@"Ошибка при распаковке архива в каталог ""{0}"".", outDir), e);
            }
        }
        /// <summary>
        /// Возвращает полный путь элемента архива внутри каталога <paramref name="outDir"/>.
        /// </summary>
        /// <param name="outDir">Каталог в который разархивировать.</param>
        /// <param name="entryName">Имя элемента архива.</param>
        /// <returns>Полный путь элемента.</returns>
        private static string GetEntryPath(string outDir, string entryName)
        {
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(outDir) ? "." : outDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(baseDir, entryName));
            if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException(string.Format(@"Элемент архива ""{0}"" выходит за пределы каталога распаковки.", entryName));
            return path;
        }
        /// <summary>
        /// Распаковка архива из бинарных данных <paramref name="data"/> в каталог <paramref name="outDir"/>.
        /// </summary>
        /// <param name="data">Бинарные данные.</param>
        /// <param name="outDir">Каталог в который разархивировать.</param>
        public static void UnpackArchive(byte[] data, string outDir)
        {
            using (var ms = new MemoryStream(data))
            {
                UnpackArchive(ms, outDir);
            }
        }

        #endregion
    }
}
