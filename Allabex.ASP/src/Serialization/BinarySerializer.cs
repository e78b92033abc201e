using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using Allabex.ASP.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Allabex.ASP.Core.Compression;

namespace Allabex.ASP.Serialization
{
    [Serializable]
    public class ByteArray
    {
        public static string JsonTemplate = @"{ ""Data"":""{0}"" }";
        public ByteArray()
        {
        }
        public ByteArray(byte[] data)
        {
            Data = data;
        }
        public byte[] Data { get; set; }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    public partial class Serializer
    {
        public class Binary
        {
            private static Encoding m_StringEncoding = Encoding.GetEncoding(28591);
            /// <summary>
            /// Кодировка бинарных данных преобразованных в строку. По умолчанию ISO-8859-1: каждый байт - один символ, строка читается обратно без потерь.
            /// </summary>
            public static Encoding StringEncoding
            {
                get
                {
                    return m_StringEncoding;
                }
                set
                {
                    m_StringEncoding = value;
                }
            }
            /// <summary>
            /// Сериализует объект в бинарные данные.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Бинарные данные.</returns>
            public static byte[] Serialize(object obj)
            {
                using (var ms = new MemoryStream())
                {
                    Serialize(obj, ms);
                    return ms.ToArray();
                }
            }
            /// <summary>
            /// Сериализует объект <paramref name="obj"/> в поток данных <paramref name="toStream"/>.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <param name="toStream">Поток данных в который поместить бинарные данные.</param>
            public static void Serialize(object obj, Stream toStream)
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(toStream, obj);
            }
            /// <summary>
            /// Сериализует объект в Json строку (Base64String).
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Json формата.</returns>
            public static string SerializeToJsonString(object obj)
            {
                var data = Serialize(obj);
                return Serializer.Json.Serialize(data);
            }
            /// <summary>
            /// Сериализует объект в строку закодированную "url-кодировкой".
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка закодированная "url-кодировкой".</returns>
            public static string SerializeToUrlString(object obj)
            {
                var data = Serialize(obj);
                return HttpUtility.UrlEncode(data);
            }
            /// <summary>
            /// Сериализует объект в строку Base64String.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Base64String.</returns>
            public static string SerializeToBase64String(object obj)
            {
                var data = Serialize(obj);
                return Convert.ToBase64String(data);
            }
            /// <summary>
            /// Сериализует объект в HEX строку, где каждый байт данных представлен двумя шестнадцатеричными числами.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>HEX строка.</returns>
            public static string SerializeToHexString(object obj)
            {
                var data = Serialize(obj);
                return data.ToHexString();
            }
            /// <summary>
            /// Сериализует объект в закодированную строку.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Закодированная строка.</returns>
            public static string SerializeToEncodeString(object obj)
            {
                var data = Serialize(obj);
                return StringEncoding.GetString(data);
            }

            /// <summary>
            /// Десериализует бинарные данные в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="data">Бинарные данные.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(byte[] data)
            {
                using (var ms = new MemoryStream(data))
                {
                    return Deserialize<T>(ms);
                }
            }
            /// <summary>
            /// Десериализует бинарные данные из потока <paramref name="fromStream"/> в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="fromStream">Поток бинарных данных.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(Stream fromStream)
            {
                var formatter = new BinaryFormatter();
                return (T)formatter.Deserialize(fromStream);
            }
            /// <summary>
            /// Десериализует объект из Json строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T DeserializeJsonString<T>(string jsonString)
            {
                var data = Serializer.Json.Deserialize<byte[]>(jsonString);
                return Deserialize<T>(data);
            }
            /// <summary>
            /// Десериализует объект из строки закодированной "url-кодировкой".
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="urlString">Строка закодированная "url-кодировкой".</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T DeserializeUrlString<T>(string urlString)
            {
                var data = HttpUtility.UrlDecodeToBytes(urlString, StringEncoding);
                return Deserialize<T>(data);
            }
            /// <summary>
            /// Десериализует объект из строки Base64String.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="base64String">Строка Base64String.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T DeserializeBase64String<T>(string base64String)
            {
                var data = Convert.FromBase64String(base64String);
                return Deserialize<T>(data);
            }
            /// <summary>
            /// Десериализует объект из HEX строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="hexString">HEX строка.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T DeserializeHexString<T>(string hexString)
            {
                var data = ArrayExtensions.ByteArrayFromHexString(hexString);
                return Deserialize<T>(data);
            }
            /// <summary>
            /// Десериализует объект из закодированной строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="encodeString">Закодированная строка.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T DeserializeEncodeString<T>(string encodeString)
            {
                var data = StringEncoding.GetBytes(encodeString);
                return Deserialize<T>(data);
            }

            /// <summary>
            /// Сериализует и сжимает объект.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Сжатые бинарные данные.</returns>
            public static byte[] Zip(object obj)
            {
                var data = Serialize(obj);
                return Core.Compression.Zip.Pack(data);
            }
            /// <summary>
            /// Сериализует и сжимает объект в поток данных <paramref name="toStream"/>.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <param name="toStream">Поток данных в который поместить сжатые данные.</param>
            public static void Zip(object obj, Stream toStream)
            {
                var data = Serialize(obj);
                Core.Compression.Zip.Pack(data, toStream);
            }
            /// <summary>
            /// Сериализует и сжимает объект в Json строку.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Json формата.</returns>
            public static string ZipToJsonString(object obj)
            {
                var data = Zip(obj);
                return Serializer.Json.Serialize(data);
            }
            /// <summary>
            /// Сериализует и сжимает объект в строку закодированную "url-кодировкой".
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка закодированная "url-кодировкой".</returns>
            public static string ZipToUrlString(object obj)
            {
                var data = Zip(obj);
                return HttpUtility.UrlEncode(data);
            }
            /// <summary>
            /// Сериализует и сжимает объект в строку Base64String.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Base64String.</returns>
            public static string ZipToBase64String(object obj)
            {
                var data = Zip(obj);
                return Convert.ToBase64String(data);
            }
            /// <summary>
            /// Сериализует и сжимает объект в HEX строку.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>HEX строка.</returns>
            public static string ZipToHexString(object obj)
            {
                var data = Zip(obj);
                return data.ToHexString();
            }
            /// <summary>
            /// Сериализует и сжимает объект в закодированную строку.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Закодированная строка.</returns>
            public static string ZipToEncodeString(object obj)
            {
                var data = Zip(obj);
                return StringEncoding.GetString(data);
            }

            /// <summary>
            /// Распаковывает сжатые бинарные данные в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="data">Сжатые бинарные данные.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Unzip<T>(byte[] data)
            {
                var unzipData = Core.Compression.Zip.Unpack(data);
                return Deserialize<T>(unzipData);
            }
            /// <summary>
            /// Распаковывает данные из потока сжатых данных в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="fromStream">Поток сжатых данных.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Unzip<T>(Stream fromStream)
            {
                var unzipData = Core.Compression.Zip.Unpack(fromStream);
                return Deserialize<T>(unzipData);
            }
            /// <summary>
            /// Распаковывает объект из Json строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T UnzipJsonString<T>(string jsonString)
            {
                var data = Serializer.Json.Deserialize<byte[]>(jsonString);
                return Unzip<T>(data);
            }
            /// <summary>
            /// Распаковывает объект из строки закодированной "url-кодировкой".
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="urlString">Строка закодированная "url-кодировкой".</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T UnzipUrlString<T>(string urlString)
            {
                var data = HttpUtility.UrlDecodeToBytes(urlString, StringEncoding);
                return Unzip<T>(data);
            }
            /// <summary>
            /// Распаковывает объект из строки Base64String.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="base64String">Строка Base64String.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T UnzipBase64String<T>(string base64String)
            {
                var data = Convert.FromBase64String(base64String);
                return Unzip<T>(data);
            }
            /// <summary>
            /// Распаковывает объект из HEX строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="hexString">HEX строка.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T UnzipHexString<T>(string hexString)
            {
                var data = ArrayExtensions.ByteArrayFromHexString(hexString);
                return Unzip<T>(data);
            }
            /// <summary>
            /// Распаковывает объект из закодированной строки.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="encodeString">Закодированная строка.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T UnzipEncodeString<T>(string encodeString)
            {
                var data = StringEncoding.GetBytes(encodeString);
                return Unzip<T>(data);
            }

        }

    }
}
