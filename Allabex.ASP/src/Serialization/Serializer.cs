using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Allabex.ASP.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Allabex.ASP.Serialization
{
    public partial class Serializer
    {
        public static Encoding DefaultStringEncoding { get { return Encoding.UTF8; } }

        public Serializer(DataFormat dataFormat)
        {
            Format = dataFormat;
        }

        /// <summary>
        /// Формат данных сериализации.
        /// </summary>
        public DataFormat Format { get; private set; }

        /// <summary>
        /// Сериализует объект в формате <see cref="Format"/>.
        /// </summary>
        /// <param name="obj">Объект.</param>
        /// <returns>Сериализованные данные.</returns>
        public object Serialize(object obj)
        {
            object result = null;
            switch (Format)
            {
                case DataFormat.Json:
                    result = Json.Serialize(obj);
                    break;
                case DataFormat.Binary:
                    result = Binary.Serialize(obj);
                    break;
            }
            return result;
        }

		public class Data
        {
            /// <summary>
            /// Сериализует объект DataTable в Hashtable.
            /// </summary>
            /// <param name="table">DataTable.</param>
            /// <returns>Hashtable представляющая данные из DataTable объекта.</returns>
            public static IDictionary Serialize(DataTable table)
            {
                try
                {
                    var Result = new Dictionary<string, object>();

                    Result.Add("Name", table.TableName);
                    var Header = new Dictionary<string, object>();
                    Result.Add("Header", Header);
                    foreach (DataColumn column in table.Columns)
                    {
                        Header.Add(column.ColumnName, column.DataType.ToString()); // по типу определяется тип колонки при десериализации
                    }
                    var Rows = new ArrayList();
                    Result.Add("Rows", Rows);
                    foreach (DataRow dataRow in table.Rows)
                    {
                        var Row = new Dictionary<string, object>();
                        foreach (DataColumn column in table.Columns)
                        {
                            Row.Add(column.ColumnName, dataRow[column]);
                        }
                        Rows.Add(Row);
                    }
                    Result.Add("TotalRows", Rows.Count); // не используется в десериализации
                    // Может использоваться javascript-клиентом или иными средствами.
                    return Result;
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при сериализации таблицы данных.", e);
                }
            }

            /// <summary>
            /// Десериализует объект DataTable из Hashtable.
            /// </summary>
            /// <param name="container">Hashtable представляющая данные.</param>
            /// <returns>DataTable содержащая данные из Hashtable.</returns>
            public static DataTable Deserialize(IDictionary container)
            {
                try
                {
                    var result = new DataTable((string)container["Name"]);
                    var header = (JToken)container["Header"];
                    foreach (JProperty field in header)
                    {
                        var column = new DataColumn(field.Name, (Type.GetType(field.Value.Value<string>())));
                        result.Columns.Add(column);

                    }
                    var rows = (JArray)container["Rows"];
                    foreach (JObject row in rows)
                    {
                        var dataRow = result.NewRow();
                        foreach (DataColumn column in result.Columns)
                        {
                            var value = ((JValue)row[column.ColumnName]).Value;
                            if (value == null)
                            {
                                dataRow[column] = DBNull.Value;
                            }
                            else
                            {
                                dataRow[column] = row[column.ColumnName].ToObject(column.DataType);
                            }
                        }

                        result.Rows.Add(dataRow);
                    }
                    return result;
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при десериализации таблицы данных.", e);
                }
            }
            /// <summary>
            /// Десериализует объект DataTable из Hashtable.
            /// </summary>
            /// <param name="container">Dictionary представляющая данные.</param>
            /// <returns>DataTable содержащая данные из Hashtable.</returns>
            public static DataTable Deserialize(IDictionary<string, object> container)
            {
                var hashtable = new Dictionary<string, object>(container);
                return Deserialize((IDictionary)hashtable);
            }
        }
		public class Json
        {
            /// <summary>
            /// Расширение файла Json объекта.
            /// </summary>
            public static string defaultFileNameExtension = ".json";
            static Encoding m_StringEncoding = DefaultStringEncoding;
			/// <summary>
            /// Кодировка бинарных данных. По умолчанию Unicode (UTF-8).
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

            #region Serialize

            /// <summary>
            /// Сериализует объект в Json формат.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Json формата.</returns>
            public static string Serialize(object obj)
            {
                try
                {
                    if (obj is IJsonSerializable)
                    {
                        return ((IJsonSerializable)obj).JsonSerialize();
                    }
                    if (obj is Allabex.ASP.Json)
                    {
                        return ((Allabex.ASP.Json)obj).RawString;
                    }
                    if (obj is DataTable)
                    {
                        return JsonConvert.SerializeObject(Data.Serialize((DataTable)obj), Formatting.Indented);
                    }
                    if (obj is byte[])
                    {
                        return Serialize(new ByteArray((byte[])obj));
                    }
                    return JsonConvert.SerializeObject(obj, Formatting.Indented);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при сериализации объекта.", e);
                }
            }
            
            /// <summary>
            /// Сериализует объект <paramref name="obj"/> в поток данных <paramref name="toStream"/> в Json формате.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <param name="toStream">Поток данных в который поместить данные Json формата.</param>
            public static void Serialize(object obj, Stream toStream)
            {
                try
                {
                    var jsonStr = Serialize(obj);
                    var bytes = StringEncoding.GetBytes(jsonStr);
                    toStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при сериализации объекта.", e);
                }
            }

            /// <summary>
            /// Сериализует объект в бинарные данные Json формата.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Бинарные данные.</returns>
            public static byte[] SerializeToByteArray(object obj)
            {
                var jsonStr = Serialize(obj);
                return StringEncoding.GetBytes(jsonStr);
            }

            #endregion
            #region Deserialize
            /// <summary>
            /// Десериализует строку Json формата в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(string jsonString)
            {
                return (T)Deserialize(jsonString, typeof(T));
            }
            /// <summary>
            /// Десериализует строку Json формата в анонимный объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <param name="anonymous">Анонимный объект типа <typeparamref name="T"/>. Значение любое, но не равное <see langword="null"/>.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(string jsonString, T anonymous)
            {
                return JsonConvert.DeserializeAnonymousType(jsonString, anonymous);
            }
            /// <summary>
            /// Десериализует данные Json формата из потока данных <paramref name="fromStream"/> в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="fromStream">Поток данных Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(Stream fromStream)
            {
                try
                {
                    var jsonStr = fromStream.ReadString(false);
                    return Deserialize<T>(jsonStr);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при десериализации объекта.", e);
                }
            }
            /// <summary>
            /// Десериализует данные Json формата из бинарного массива в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="data">Бинарные данные Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Deserialize<T>(byte[] data)
            {
                try
                {
                    var jsonStr = StringEncoding.GetString(data);
                    return Deserialize<T>(jsonStr);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при десериализации объекта.", e);
                }
            }
            /// <summary>
            /// Десериализует строку Json формата в объект указанного типа.
            /// </summary>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <param name="type">Тип объекта в который десериализовать.</param>
            /// <returns>Объект типа <paramref name="type"/>.</returns>
            public static object Deserialize(string jsonString, Type type)
            {
                try
                {
                    if (type.Equals(typeof(Allabex.ASP.Json)))
                    {
                        return new Allabex.ASP.Json(jsonString);
                    }
                    if (type.Equals(typeof(object)))
                    {
                        return JsonConvert.DeserializeObject(jsonString);
                    }
                    if (type.Equals(typeof(DataTable)))
                    {
                        return Data.Deserialize(JsonConvert.DeserializeObject<Hashtable>(jsonString));
                    }
                    if (type.Equals(typeof(byte[])))
                    {
                        return ((ByteArray)Deserialize(jsonString, typeof(ByteArray))).Data;
                    }
                    return JsonConvert.DeserializeObject(jsonString, type);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при десериализации объекта.", e);
                }
            }

            #endregion
            #region Zip

            /// <summary>
            /// Сжать объект.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Строка Json формата представляющая собой сжатый объект.</returns>
            public static string Zip(object obj)
            {
                try
                {
                    byte[] data;
                    var str = Serialize(obj);
                    data = StringEncoding.GetBytes(str);
                    var zipData = Core.Compression.Zip.Pack(data);
                    var bytearray = new ByteArray(zipData);

                    return JsonConvert.SerializeObject(bytearray);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при сжатии объекта.", e);
                }
            }

            /// <summary>
            /// Сжать объект.
            /// </summary>
            /// <param name="obj">Объект.</param>
            /// <returns>Бинарные данные представляющие собой сжатый объект.</returns>
            public static byte[] ZipToByteArray(object obj)
            {
                try
                {
                    byte[] data;
                    if (obj is byte[])
                    {
                        data = (byte[])obj;
                    }
                    else
                    {
                        var str = Serialize(obj);
                        data = StringEncoding.GetBytes(str);
                    }
                    return Core.Compression.Zip.Pack(data);
                }
                catch (Exception e)
                {
                    throw new Exception("Ошибка при сжатии объекта.", e);
                }
            }
            /// <summary>
            /// Распаковывает данные из строки Json формата в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="jsonString">Строка Json формата.</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Unzip<T>(string jsonString)
            {
                var bytearray = JsonConvert.DeserializeObject<ByteArray>(jsonString);
                return Unzip<T>(bytearray.Data);
            }
            /// <summary>
            /// Распаковывает данные из бинарного массива в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="data">Сжатые бинарные данные</param>
            /// <returns>Объект типа <typeparamref name="T"/>.</returns>
            public static T Unzip<T>(byte[] data)
            {
                var unzipData = Core.Compression.Zip.Unpack(data);
                var str = StringEncoding.GetString(unzipData);
                return Deserialize<T>(str);
            }
            /// <summary>
            /// Распаковывает данные из потока данных в объект указанного типа.
            /// </summary>
            /// <typeparam name="T">Тип объекта.</typeparam>
            /// <param name="fromStream">Поток сжатых данных</param>
            /// <returns>Объект указанного типа <typeparamref name="T"/>.</returns>
            public static T Unzip<T>(Stream fromStream)
            {
                var unzipData = Core.Compression.Zip.Unpack(fromStream);
                var str = StringEncoding.GetString(unzipData);
                return Deserialize<T>(str);
            }

            #endregion

        }
    }
}
