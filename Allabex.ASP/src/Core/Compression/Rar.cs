using System;
using System.IO;
using System.Linq;
using Allabex.ASP.Core.Extensions;

namespace Allabex.ASP.Core.Compression
{
    public class Rar
    {
        #region Rar compression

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
            throw new NotImplementedException("Rar архиватор не реализован.");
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
            throw new NotImplementedException("Rar архиватор не реализован.");
        }

        #endregion
    }
}
