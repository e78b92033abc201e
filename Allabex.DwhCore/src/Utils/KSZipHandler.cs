/*
 * Wraps SharpZipLib to pack files and folder trees into zip files, unpack them, deflate and
 * inflate byte arrays in memory, and compute CRC32 checksums. The file methods check their path
 * arguments first and return 0, -1, false or nothing instead of throwing on blank or missing
 * paths. Most of them catch I/O failures and show them in a message box (KSMessageBox or the
 * Windows Forms one) rather than passing them on. ZipDirectory walks a tree through the recursive
 * AddZippedDirToStream, naming entries relative to the root. UnZipToDirectory rebuilds such a tree
 * under a target folder, vetting each entry path with EnsureInsideDirectory.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Allabex.DwhCore.MessageBox;

namespace Allabex.DwhCore.Utils
{
    /// <summary>
    /// Класс содержит методы для работы со сжатыми архивами
    /// </summary>
    public static class KSZipHandler
    {
        /// <summary>
        /// Вычислить контрольную сумму файла
        /// </summary>
        /// <param name="inputFileName">Файл</param>
        /// <returns>Контрольная сумма</returns>
        public static long GetUnZippedCRC32(string inputFileName)
        {
            // Blank or missing paths return 0 without opening anything. An empty file also yields
            // 0, since the CRC32 of no bytes is 0, so the result alone does not tell the two cases
            // apart.
            if (inputFileName == null || inputFileName.Trim() == string.Empty || !File.Exists(inputFileName))
            {
                return 0;
            }

            try
            {
                FileStream inputFile = File.OpenRead(inputFileName);

                if (inputFile == null) return 0;

                // The whole file is read into one array sized by its length, and the checksum is
                // taken over that array in a single Update call.
                byte[] dataToUnZip = new byte[inputFile.Length];
                inputFile.Read(dataToUnZip, 0, dataToUnZip.Length);
                inputFile.Close();

                Crc32 crc32 = new Crc32();
                crc32.Reset();
                crc32.Update(dataToUnZip);
                return crc32.Value;
            }

            catch (IOException e)
            {
                // All three caught exception types get the same message with the path and the
                // reason, then fall through to return 0. Other exception types reach the caller.
                KSMessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, e.Message));
            }
            catch (System.Security.SecurityException e)
            {
                KSMessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                KSMessageBox.Show(string.Format("Ошибка открытия файла {0} \r\n {1} ", inputFileName, e.Message));
            }

            return 0;
        }

        /// <summary>
        /// Добавляет каталог в zip-архив Рекурсионный метод
        /// </summary>
        /// <param name="basePath">Базовый путь - каталог, который будет являться корневым в архиве</param>
        /// <param name="dirPath">Полный путь к добавляемому каталогу в архив. Внутри каталога можно создавать подкаталоги и добавлять файлы - все они войдут в архив.</param>
        /// <param name="zipOutputStream"></param>
        private static void AddZippedDirToStream(string basePath, string dirPath, ZipOutputStream zipOutputStream)
        {
            // Entry names are made by cutting basePath off the front of each path, so every path
            // must start with it. ZipDirectory passes the same folder as both arguments, and
            // recursion only passes children of dirPath, so the check holds on those calls.
            if (!dirPath.StartsWith(basePath))
            {
                throw new ArgumentException("Путь к сжимаемому каталогу должен быть в basePath", "dirPath");
            }
            // Example: basePath C:\data and dirPath C:\data\sub\x give \sub\x, stored as the entry
            // sub\x\. For the root itself bPath is empty and no entry is written, so the archive
            // has no top-level folder entry.
            string bPath = dirPath.Substring(basePath.Length);

            if (!string.IsNullOrEmpty(bPath.Trim()))
            {
                // The trailing separator marks the entry as a folder, and its size is 0 because no
                // data follows it.
                ZipEntry entry = new ZipEntry(string.Format("{0}{1}", bPath.Trim(Path.DirectorySeparatorChar), Path.DirectorySeparatorChar));
                entry.DateTime = DateTime.Now;
                entry.Size = 0;
                zipOutputStream.PutNextEntry(entry);
            }

            // Subfolders are recursed into before this folder's files are written, so nested
            // entries come before the folder's own files in the archive.
            string[] dirs = Directory.GetDirectories(dirPath);
            foreach (string dir in dirs)
            {
                AddZippedDirToStream(basePath, dir, zipOutputStream);
            }

            string[] files = Directory.GetFiles(dirPath);
            foreach (string file in files)
            {
                // Each file is read whole into memory and stored under its path relative to
                // basePath; for example, C:\data\sub\a.txt becomes sub\a.txt. The stream is closed
                // before the entry is written, and the using block then disposes it again, which
                // FileStream permits.
                using (FileStream inputFile = File.OpenRead(file))
                {
                    byte[] dataToZip = new byte[inputFile.Length];

                    inputFile.Read(dataToZip, 0, dataToZip.Length);
                    string entryName = file.Substring(basePath.Length);
                    ZipEntry entry = new ZipEntry(entryName.Trim(Path.DirectorySeparatorChar));
                    entry.DateTime = DateTime.Now;
                    entry.Size = inputFile.Length;
                    inputFile.Close();

                    // Bytes written after PutNextEntry belong to that entry until the next
                    // PutNextEntry or Finish.
                    zipOutputStream.PutNextEntry(entry);
                    zipOutputStream.Write(dataToZip, 0, dataToZip.Length);
                }
            }
        }

        /// <summary>
        /// Сжатие каталога в файл zip-архива
        /// </summary>
        /// <param name="dirPath">Путь к сжимаемому каталогу</param>
        /// <param name="zipFileName">Имя файла zip-архива с путём</param>
        /// <param name="password">пароль</param>
        /// <returns>true-архивализация успешно выполнена false-ошибка</returns>
        public static bool ZipDirectory(string dirPath, string zipFileName, string password)
        {
            // Returns false without touching the disk when the source folder is blank or missing
            // or the archive name is blank. An existing archive file is overwritten by
            // File.Create.
            if (dirPath == null || dirPath.Trim() == string.Empty || !Directory.Exists(dirPath)
                || zipFileName == null || zipFileName.Trim() == string.Empty)
            {
                return false;
            }
            try
            {
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFileName)))
                {
                    // A whitespace-only password is ignored, so the archive is then written
                    // without encryption.
                    if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(password.Trim()))
                    {
                        s.Password = password;
                    }
                    s.SetLevel(6); // 0 - store only to 9 - means best compression
                    AddZippedDirToStream(dirPath, dirPath, s);
                    // Finish writes the central directory that lists all entries, and Close then
                    // releases the file before the using block disposes it.
                    s.Finish();
                    s.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including the ArgumentException from AddZippedDirToStream, is shown
                // in a Windows Forms message box and reported as false. Whatever part of the
                // archive file was already created stays on disk.
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка сжатия каталога {0}, {1}  \r\n {2} ", dirPath, zipFileName, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Распаковать файлы из zip-архива в каталог
        /// </summary>
        /// <param name="zipFileName">zip-файл для распаковки</param>
        /// <param name="dirPath">Полный путь каталога, в который распакуется каталог из zip-файла</param>
        /// <param name="password">пароль</param>
        /// <returns>true-разархивация успешно выполнена false-ошибка</returns>
        public static bool UnZipToDirectory(string zipFileName, string dirPath, string password)
        {
            // Only the archive must exist here; unlike ZipDirectory, the target folder may be
            // missing and is created below.
            if (dirPath == null || dirPath.Trim() == string.Empty || zipFileName == null || zipFileName.Trim() == string.Empty
                || !File.Exists(zipFileName))
            {
                return false;
            }

            try
            {
                using (ZipInputStream s = new ZipInputStream(File.Open(zipFileName, FileMode.Open)))
                {
                    if (!string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(password.Trim()))
                    {
                        s.Password = password;
                    }
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    // GetNextEntry returns null after the last entry, which ends the loop. Reading
                    // s after each call yields only that entry's data.
                    for (ZipEntry theEntry = s.GetNextEntry(); theEntry != null; theEntry = s.GetNextEntry())
                    {
                        if (theEntry.IsDirectory)
                        {
                            // Каталог внутри zip-файла. Проверим, существует ли он на диске и создадим. 
                            // Вообще-то в zip-архиве можно создать пустой каталог и не положить туда файлов, 
                            // кроме того, можно создать иерархию из нескольких каталогов, в которых не содержится файлов.
                            // Важно и то, что можно создать такую иерархию, которая не имеет корневого каталога в архиве с которого всё начинается,
                            // так можно сделать множественную иерархию.
                            string pathToDirectory =
                                string.Format("{0}{1}{2}", dirPath.TrimEnd(Path.DirectorySeparatorChar),
                                              Path.DirectorySeparatorChar, theEntry.Name.Trim(Path.DirectorySeparatorChar));
                            // The check runs before the folder is created. An entry name whose ..
                            // segments resolve outside dirPath raises InvalidDataException and
                            // stops the extraction, and entries unpacked before it remain on disk.
                            EnsureInsideDirectory(dirPath.TrimEnd(Path.DirectorySeparatorChar), pathToDirectory, theEntry.Name);
                            if (!Directory.Exists(pathToDirectory))
                            {
                                Directory.CreateDirectory(pathToDirectory);
                            }
                            continue;
                        }
                        // обычный файл внутри zip-архива.
                        string zippedFileFullName =
                            string.Format("{0}{1}{2}", dirPath.TrimEnd(Path.DirectorySeparatorChar),
                                          Path.DirectorySeparatorChar, theEntry.Name);
                        EnsureInsideDirectory(dirPath.TrimEnd(Path.DirectorySeparatorChar), zippedFileFullName, theEntry.Name);
                        // Проверим существует ли директория в которой создастся файл и создадим её если нет
                        string directoryName = Path.GetDirectoryName(zippedFileFullName);
                        // A file entry need not follow an entry for its folder, so the parent
                        // folder is created here when it is missing.
                        if (!Directory.Exists(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }
                        // File.Create overwrites an existing file. Data is copied in 2048-byte
                        // chunks until Read returns 0, which marks the end of the current entry,
                        // not of the whole archive.
                        using (FileStream streamWriter = File.Create(zippedFileFullName))
                        {
                            int size = 2048;
                            byte[] data = new byte[size];
                            while (true)
                            {
                                size = s.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    streamWriter.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            streamWriter.Close();
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Every exception, including the InvalidDataException from EnsureInsideDirectory,
                // ends extraction with a Windows Forms message box naming both paths, and the
                // method returns false.
                System.Windows.Forms.MessageBox.Show(string.Format("Ошибка распаковки файла {0}, {1}  \r\n {2} ", zipFileName, dirPath, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Проверяет, что путь элемента архива находится внутри каталога распаковки
        /// </summary>
        private static void EnsureInsideDirectory(string baseDir, string path, string entryName)
        {
            // The base is given exactly one trailing separator before the prefix test, so C:\out
            // does not accept C:\outside\a.txt, because C:\out\ is not a prefix of it.
            string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                              + Path.DirectorySeparatorChar;
            // GetFullPath resolves .. segments first, so a path like C:\out\..\x is tested by
            // where it actually lands. The comparison ignores case, as Windows file names do.
            string fullPath = Path.GetFullPath(path);
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("Элемент архива {0} указывает за пределы каталога распаковки", entryName));
            }
        }

        /// <summary>
        /// Сжатие файла
        /// </summary>
        /// <param name="inputFileName">Полный путь к сжимаемому файлу</param>
        /// <param name="zipFileName">Полный путь к архиву</param>
        /// <returns>Контрольная сумма</returns>
        public static long Zip(string inputFileName, string zipFileName)
        {
            // -1 marks rejected arguments. On success the method returns the CRC32 of the data
            // before compression, the same value GetUnZippedCRC32 gives for the source file.
            long crc = -1;
            if (inputFileName == null || inputFileName.Trim() == string.Empty
                || !File.Exists(inputFileName) || zipFileName == null || zipFileName.Trim() == string.Empty)
            {
                return crc;
            }

            try
            {
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipFileName)))
                {
                    zipOutputStream.SetLevel(6); // 0 - store only to 9 - means best compression

                    using (FileStream inputFile = File.OpenRead(inputFileName))
                    {
                        if (inputFile == null) return crc;
                        byte[] dataToZip = new byte[inputFile.Length];
                        inputFile.Read(dataToZip, 0, dataToZip.Length);

                        // The entry is named by inputFileName exactly as passed, so a full path
                        // becomes the name stored in the archive.
                        ZipEntry entry = new ZipEntry(inputFileName);
                        entry.DateTime = DateTime.Now;
                        entry.Size = inputFile.Length;

                        inputFile.Close();

                        //вычисление Crc для дополнительных проверок
                        Crc32 crc32 = new Crc32();
                        crc32.Reset();
                        crc32.Update(dataToZip);
                        // The checksum is set on the entry before PutNextEntry, and the same value
                        // is kept as the method's result.
                        entry.Crc = crc32.Value;
                        crc = crc32.Value;

                        zipOutputStream.PutNextEntry(entry);
                        zipOutputStream.Write(dataToZip, 0, dataToZip.Length);
                        // Finish writes the central directory before Close, and the outer using
                        // then disposes the already closed stream.
                        zipOutputStream.Finish();
                        zipOutputStream.Close();
                    }
                }
            }

            catch (IOException e)
            {
                // All three caught exception types report both paths and fall through to return
                // crc. Other exceptions reach the caller.
                KSMessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, e.Message));
            }
            catch (System.Security.SecurityException e)
            {
                KSMessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                KSMessageBox.Show(string.Format("Ошибка работы с файлами {0}, {1}  \r\n {2} ", inputFileName, zipFileName, e.Message));
            }

            return crc;
        }

        /// <summary>
        /// Распаковка файлов из zip-архива
        /// </summary>
        /// <param name="zipFileName">zip-файл</param>
        /// <param name="outputFileName">куда распаковывать файл</param>
        public static void UnZip(string zipFileName, string outputFileName)
        {
            // Returns silently on blank or missing paths. Unlike the other file methods, no
            // exceptions are caught here, so read and write failures reach the caller.
            if (zipFileName == null || zipFileName.Trim() == string.Empty
                || !File.Exists(zipFileName) || outputFileName == null || outputFileName.Trim() == string.Empty)
            {
                return;
            }
            // Example: report.zip becomes report, while data.txt is kept as it is. EndsWith is
            // case-sensitive here, so report.ZIP is also kept unchanged.
            string outputPath = outputFileName.EndsWith(".zip")
                ? outputFileName.Substring(0, outputFileName.Length - ".zip".Length)
                : outputFileName;
            using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(zipFileName)))
            {
                // Every entry is written to the same outputPath, and each File.Create truncates
                // the previous one, so the file ends up holding the last entry's data. For the
                // single-entry archives that Zip produces, that is the one file.
                while (zipInputStream.GetNextEntry() != null)
                {
                    using (FileStream streamWriter = File.Create(outputPath))
                    {
                        int size = 2048;
                        byte[] data = new byte[size];
                        while (true)
                        {
                            size = zipInputStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                streamWriter.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                        streamWriter.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Сжимает байтовый массив
        /// </summary>
        /// <param name="sourceStream">Поток сжатия</param>
        /// <returns>сжатый байтовый массив</returns>
        public static byte[] Compress(MemoryStream sourceStream)
        {
            // A null stream gives null. ToArray copies the stream's whole contents whatever its
            // current Position is.
            if (sourceStream == null)
            {
                return null;
            }
            return Compress(sourceStream.ToArray());
        }

        /// <summary>
        /// Сжимает байтовый массив
        /// </summary>
        /// <param name="bytes">байтовый массив</param>
        /// <returns>сжатый байтовый массив</returns>
        public static byte[] Compress(byte[] bytes)
        {
            MemoryStream compressStream = new MemoryStream();
            // Data is written through a deflater set to BEST_COMPRESSION into a memory buffer.
            // Close flushes the deflater's remaining output into compressStream before ToArray,
            // and MemoryStream.ToArray still works after the stream is closed.
            Stream unCompressedStream = new DeflaterOutputStream(compressStream, new ICSharpCode.SharpZipLib.Zip.Compression.Deflater(ICSharpCode.SharpZipLib.Zip.Compression.Deflater.BEST_COMPRESSION));

            unCompressedStream.Write(bytes, 0, bytes.Length);
            unCompressedStream.Close();
            return compressStream.ToArray();
        }

        /// <summary>
        /// Распаковка массива
        /// </summary>
        /// <param name="bytes">массив для распаковки</param>
        public static byte[] Decompress(byte[] bytes)
        {
            if (bytes == null)
            {
                // A null input throws, whereas Compress(MemoryStream) returns null for null. The
                // input is expected in the form Compress produces.
                throw new ArgumentNullException("bytes", "Невозможно распаковать null");
            }

            Stream compressedStream = new InflaterInputStream(new MemoryStream(bytes));
            MemoryStream unCompressedStream = new MemoryStream();

            // Data is read in 4096-byte batches until Read returns 0 or less, so the output size
            // is not bounded by the input size.
            byte[] batch = new byte[4096];
            while (true)
            {
                var len = compressedStream.Read(batch, 0, batch.Length);
                if (len <= 0) break;
                unCompressedStream.Write(batch, 0, len);
            }
            compressedStream.Close();
            return unCompressedStream.ToArray();
        }

        /// <summary>
        /// Вычислите CRC32 для массива байт
        /// </summary>
        /// <param name="bytes">массив байт</param>
        public static long GetCRC32(byte[] bytes)
        {
            if (bytes == null)
            {
                // A null input throws, unlike GetUnZippedCRC32, which returns 0 for a missing
                // file.
                throw new ArgumentNullException("bytes", "Невозможно подсчитать контрольную сумму null");
            }

            try
            {
                Crc32 crc32 = new Crc32();
                crc32.Reset();
                crc32.Update(bytes);
                return crc32.Value;
            }
            catch (Exception e)
            {
                // Any exception is shown to the user, and the method falls through to return 0.
                KSMessageBox.Show(string.Format("Ошибка подсчета контрольной суммы\r\n{0} ", e.Message));
            }
            return 0;
        }
    }
}
