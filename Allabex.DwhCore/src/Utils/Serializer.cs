/*
 * Serializes objects of one reference type T with BinaryFormatter to and from files, byte arrays
 * and streams. Every deserialize path ends in DeserializeFromStream, which rewinds the stream to
 * position 0 and casts the result with "as". A stored object of a different type therefore comes
 * back as null rather than throwing. Serializing to an array goes through SerializeToMemoryStream.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.DwhCore.Utils
{
    public class Serializer<T> where T : class
    {
        #region Методы (6) 
        
        #region Methods: Public (6) 

        /// <summary>
        /// Десериализация из файла
        /// </summary>
        /// <param name="path">Путь с именем файла</param>
        /// <returns>Объект T</returns>
        public T DeserializeFromFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path", "Некорректное имя файла");
            }
            // A missing file is reported before opening, with FileNotFoundException carrying the
            // path; the stream is closed when reading ends, even if it fails.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Не найден файл", path);
            }
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                return DeserializeFromStream(stream);
            }
        }

        /// <summary>
        /// Десериализация из буфера
        /// </summary>
        /// <param name="buffer">Буффер</param>
        /// <returns>Объект Т</returns>
        public T DeserializeFromArray(byte[] buffer)
        {
            // An empty array is rejected with the same ArgumentNullException as a null one.
            if (buffer == null || buffer.Length == 0)
            {
                throw new ArgumentNullException("buffer", "Буффер десериализации не инициализирован");
            }
            MemoryStream stream = new MemoryStream(buffer);
            return DeserializeFromStream(stream);
        }

        /// <summary>
        /// Десериализация из потока
        /// </summary>
        /// <param name="stream">Поток памяти</param>
        /// <returns>Объект Т</returns>
        public T DeserializeFromStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream", "Поток десериализации не инициализирован");
            }
            // Reading always starts at the beginning whatever the caller's position was, so the
            // stream must be seekable; setting Position on a non-seekable stream throws
            // NotSupportedException.
            stream.Position = 0;
            var deserializer = new BinaryFormatter();
            return deserializer.Deserialize(stream) as T;
        }

        /// <summary>
        /// Сериализация в файл
        /// </summary>
        /// <param name="t">Объет T</param>
        /// <param name="path">Путь с именем файла</param>
        public void SerializeToFile(T t, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path", "Некорректное имя файла");
            }
            if (t == null)
            {
                throw new ArgumentNullException("t", "Объект не инициализирован");
            }
            // File.Create overwrites an existing file at the path.
            using (Stream stream = File.Create(path))
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(stream, t);
                stream.Close();
            }
        }

        /// <summary>
        /// Сериализация в буфер
        /// </summary>
        /// <param name="t">Объект Т</param>
        /// <returns>Буфер</returns>
        public byte[] SerializeToArray(T t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t", "Объект не инициализирован");
            }
            MemoryStream stream = SerializeToMemoryStream(t);
            // ToArray copies the whole written content whatever the stream's current position, so
            // the end position left by serialization does not matter here.
            return stream.ToArray();
        }
        
        /// <summary>
        /// Сериализация в потока
        /// </summary>
        /// <param name="t">Объект Т</param>
        /// <returns>Поток памяти</returns>
        public MemoryStream SerializeToMemoryStream(T t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t", "Объект не инициализирован");
            }
            MemoryStream stream = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(stream, t);
            // The stream is returned with its position at the end; a caller reading it directly
            // must rewind first, while DeserializeFromStream rewinds by itself.
            return stream;
        }
        #endregion Methods
        #endregion Методы
    }
}
