/*
 * Extension helpers for byte arrays: an MD5 hash returned as lowercase hex, conversion between
 * byte arrays and hex strings, and wrapping or writing an array as a stream. CalcMD5Hash relies on
 * ToHexString for its text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для массива
    /// </summary>
    public static class ArrayExtensions
    {

        /// <summary>
        /// Посчитать MD5 хэш данных массива
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string CalcMD5Hash( this byte[] data )
        {
            try
            {
                //Рассчитываем MD5 хэш-код для всех байтов массива
                var md5 = System.Security.Cryptography.MD5.Create();
                // Any failure, including a null array, is rethrown as a general Exception that
                // keeps the original as its inner exception.
                byte[] tmpHash = md5.ComputeHash( data );

                return tmpHash.ToHexString();
            }
            catch (Exception ex)
            {
                throw new Exception( "Ошибка при вычислении хэш кода.", ex );
            }
        }

        /// <summary>
        /// Перевести массив байт в строковое представление HEX-кода
        /// </summary>
        public static string ToHexString( this byte[] data )
        {
            if (data != null)
            {
                var strb = new StringBuilder();

                // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} yields "0aff"; null
                // input returns null rather than an empty string.
                foreach (byte b in data)
                    strb.Append( b.ToString( "x2" ) );

                return strb.ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// Восстановить массив байт из строкового представления HEX-кода
        /// </summary>
        public static byte[] ByteArrayFromHexString( string byteString )
        {
            var ret = new List<byte>();

            // Reads Length/2 two-character pairs, so in an odd-length string the last character is
            // never parsed; "0aff" gives {0x0A, 0xFF}, and a non-hex pair makes byte.Parse throw
            // FormatException.
            for (int i = 0; i < byteString.Length / 2; i++)
            {
                string b = byteString.Substring( i * 2, 2 );
                byte newByte = byte.Parse( b, System.Globalization.NumberStyles.HexNumber );
                ret.Add( newByte );
            }

            return ret.ToArray();
        }

        public static Stream ToStream( this byte[] data )
        {
            return new MemoryStream( data );
        }

        public static void CopyTo( this byte[] data, Stream toStream )
        {
            toStream.WriteData( data );
        }

    }
}
