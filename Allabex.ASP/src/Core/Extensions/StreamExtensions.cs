using System;
using System.IO;
using System.Text;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для работы с потоками данных
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Прочитать данные потока от текущей позиции до конца
        /// </summary>
        public static byte[] ToByteArray( this Stream stream )
        {
            using (var ms = new MemoryStream())
            {
                CopyTo( stream, ms );
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Прочитать текст потока (UTF-8) от текущей позиции до конца
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="close">Закрыть поток после чтения</param>
        public static string ReadString( this Stream stream, bool close )
        {
            using (var reader = new StreamReader( stream, Encoding.UTF8, true, 4096, !close ))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Скопировать данные (не более <paramref name="length"/> байтов) из потока <paramref name="fromStream"/> в поток <paramref name="toStream"/>
        /// </summary>
        public static void CopyTo( Stream fromStream, Stream toStream, long length = long.MaxValue )
        {
            var buffer = new byte[81920];
            int count;
            while (length > 0 && (count = fromStream.Read( buffer, 0, (int)Math.Min( buffer.Length, length ) )) > 0)
            {
                toStream.Write( buffer, 0, count );
                length -= count;
            }
        }

        /// <summary>
        /// Посчитать MD5 хэш данных потока
        /// </summary>
        /// <param name="stream">Поток</param>
        /// <param name="close">Закрыть поток после чтения</param>
        public static string CalcMD5Hash( Stream stream, bool close )
        {
            try
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    return md5.ComputeHash( stream ).ToHexString();
                }
            }
            finally
            {
                if (close)
                    stream.Close();
            }
        }

        /// <summary>
        /// Записать массив данных в поток
        /// </summary>
        public static void WriteData( this Stream stream, byte[] data )
        {
            stream.Write( data, 0, data.Length );
        }

        /// <summary>
        /// Известна ли длина потока
        /// </summary>
        public static bool HasLength( this Stream stream )
        {
            try
            {
                return stream.Length >= 0;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
