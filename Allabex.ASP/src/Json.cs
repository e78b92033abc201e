using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Data;
using Allabex.ASP.Serialization;
using Allabex.ASP.Core.Extensions;

namespace Allabex.ASP
{
    /// <summary>
    /// Представляет объект формата JSON.
    /// </summary>
    /// <remarks>
    /// Для доступа к объекту необходимо сделать одно из преобразований: <see cref="AsString">String</see>, <see cref="AsObject">Object</see>, <see cref="AsInteger">Int</see> и т.д.
    /// Если необходимо получить список свойств/колонок, воспользуйтесь <see cref="AsDictionary"/> и и вариантом <see cref="IsDictionary"/>. Или тем же AsObject и проверкой AsObject is IDictionary. 
    /// </remarks>
    [Serializable]
    public class Json : MarshalByRefObject, IDisposable
    {
        #region Static fields & properties

        public static string DefaultFileNameExtension = ".json";
        #endregion

        #region Ctor's

        /// <summary>
        /// Инициализация экземпляра класса.
        /// </summary>
        public Json()
        {
        }
        /// <summary>
        /// Инициализация экземпляра класса.
        /// </summary>
        /// <param name="jsonString">Строка Json формата для создания экземпляра класса.</param>
        public Json(string jsonString)
        {
            RawString = jsonString;
        }
        /// <summary>
        /// Инициализация экземпляра класса.
        /// </summary>
        /// <param name="stream">WEB-поток данных Json формата для создания экземпляра класса.</param>
        public Json(Stream stream)
        {
            RawStream = stream;
        }

        #endregion

        #region Field's

        private string fAsString;
        private object fAsObject;
        private byte? fAsByte;
        private int? fAsInteger;
        private long? fAsLong;
        private float? fAsFloat;
        private double? fAsDouble;
        private bool? fAsBoolean;
        private DateTime? fAsDateTime;
        private DataTable fAsDataTable;
        private byte[] fAsByteArray;
        private IDictionary<string, object> fAsDictionary;

        #endregion

        #region Property's

        /// <summary>
        /// Строковое представление Json объекта.
        /// </summary>
        public string RawString { get; set; }
        /// <summary>
        /// Поток данных Json объекта. Используется, когда получен запрос от web-клиента.
        /// </summary>
        public Stream RawStream { get; set; }
        /// <summary>
        /// Возвращает значение объекта как строку.
        /// </summary>
        public string AsString
        {
            get
            {
                if (fAsString == null)
                {
                    fAsString = this.As<string>();
                }
                return fAsString;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Динамическое значение объекта.
        /// </summary>
        public object AsObject
        {
            get
            {
                if (fAsObject == null)
                {
                    fAsObject = this.As<object>();
                }
                return fAsObject;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Byte.
        /// </summary>
        public byte AsByte
        {
            get
            {
                if (fAsByte == null)
                {
                    fAsByte = this.As<byte>();
                }
                return fAsByte.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Int.
        /// </summary>
        public int AsInteger
        {
            get
            {
                if (fAsInteger == null)
                {
                    fAsInteger = this.As<int>();
                }
                return fAsInteger.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Long.
        /// </summary>
        public long AsLong
        {
            get
            {
                if (fAsLong == null)
                {
                    fAsLong = this.As<long>();
                }
                return fAsLong.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Float.
        /// </summary>
        public float AsFloat
        {
            get
            {
                if (fAsFloat == null)
                {
                    fAsFloat = this.As<float>();
                }
                return fAsFloat.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Double.
        /// </summary>
        public double AsDouble
        {
            get
            {
                if (fAsDouble == null)
                {
                    fAsDouble = this.As<double>();
                }
                return fAsDouble.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Boolean.
        /// </summary>
        public bool AsBoolean
        {
            get
            {
                if (fAsBoolean == null)
                {
                    fAsBoolean = this.As<bool>();
                }
                return fAsBoolean.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как DateTime.
        /// </summary>
        public DateTime AsDateTime
        {
            get
            {
                if (fAsDateTime == null)
                {
                    fAsDateTime = this.As<DateTime>();
                }
                return fAsDateTime.Value;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как DataTable.
        /// </summary>
        public DataTable AsDataTable
        {
            get
            {
                if (fAsDataTable == null)
                {
                    fAsDataTable = this.As<DataTable>();
                }
                return fAsDataTable;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение объекта как Byte[].
        /// </summary>
        public byte[] AsByteArray
        {
            get
            {
                if (fAsByteArray == null)
                {
                    fAsByteArray = this.As<byte[]>();
                }
                return fAsByteArray;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        public IDictionary<string, object> AsDictionary
        {
            get
            {
                if (fAsDictionary == null)
                {
                    fAsDictionary = this.As<SortedDictionary<string, object>>();
                }
                return fAsDictionary;
            }
            set
            {
                RawString = Serialize(value);
                ResetCache();
            }
        }
        /// <summary>
        /// Возвращает значение определяющее является ли объект "пустым".
        /// </summary>
        public bool IsEmpty { get { return (RawString == null || RawString == "{}") && RawStream == null; } }
        public bool IsNull { get { return AsObject == null; } }
        public object this[string key]
        {
            get
            {
                try
                {
                    return AsDictionary[key];
                }
                catch (Exception) when (!IsDictionary)
                {
                    return AsObject;
                }
            }
        }

        public bool IsDictionary
        {
            get
            {
                try
                {
                    var d = AsDictionary;
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Property's static

        /// <summary>
        /// Возвращает "пустой" Json объект.
        /// </summary>
        public static Json Empty { get { return new Json("{}"); } }

        #endregion

        #region Method's

        /// <summary>
        /// Предотвращает требование специальных разрешений для методов объекта.
        /// </summary>
        /// <returns>Значение равное <see langword="null"/>.</returns>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Выполняет преобразование в объект указанного типа.
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо преобразовать объект.</typeparam>
        /// <returns>Объект указанного типа <typeparamref name="T"/>.</returns>
        public T As<T>()
        {
            try
            {
                if (typeof(T).IsTypeOf<Stream>())
                {
                    return (T)(object)RawStream;
                }
                if (RawStream != null && RawString == null)
                    RawString = RawStream.ReadString(true);
                return Serializer.Json.Deserialize<T>(RawString);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Ошибка при преобразовании Json объекта в объект типа \"{0}\".", typeof(T).FullName), e);
            }
        }
        /// <summary>
        /// Выполняет преобразование в анонимный объект указанного типа.
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо преобразовать объект.</typeparam>
        /// <param name="anonymous">Анонимный объект указанного типа <typeparamref name="T"/>. Значение любое, но не равное <see langword="null"/>.</param>
        /// <returns>Объект указанного типа <typeparamref name="T"/>.</returns>
        public T As<T>(T anonymous)
        {
            try
            {
                if (typeof(T).IsTypeOf<Stream>())
                {
                    return (T)(object)RawStream;
                }
                if (RawStream != null && RawString == null)
                    RawString = RawStream.ReadString(true);
                return Serializer.Json.Deserialize<T>(RawString, anonymous);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Ошибка при преобразовании Json объекта в объект типа \"{0}\".", typeof(T).FullName), e);
            }
        }
        /// <summary>
        /// Выполняет преобразование в объект указанного типа и предоставляет информацию о результате.
        /// </summary>
        /// <typeparam name="T">Тип к которому необходимо преобразовать объект.</typeparam>
        /// <param name="obj">Объект указанного типа <typeparamref name="T"/>.</param>
        /// <returns><see langword="true"/> если преобразование успешно, в противном случае <see langword="false"/>.</returns>
        public bool TryAs<T>(out T obj)
        {
            try
            {
                obj = As<T>();
                return true;
            }
            catch
            {
                obj = default(T);
                return false;
            }
        }

        /// <summary>
        /// Сбрасывает значения, прочитанные до присвоения нового значения объекту.
        /// </summary>
        private void ResetCache()
        {
            fAsString = null;
            fAsObject = null;
            fAsByte = null;
            fAsInteger = null;
            fAsLong = null;
            fAsFloat = null;
            fAsDouble = null;
            fAsBoolean = null;
            fAsDateTime = null;
            fAsDataTable = null;
            fAsByteArray = null;
            fAsDictionary = null;
        }

        /// <summary>
        /// Сохраняет Json объект в файл.
        /// </summary>
        /// <param name="filePath">Путь к файлу для сохранения.</param>
        public void SaveToFile(string filePath)
        {
            File.WriteAllText(filePath, RawString);
        }

        /// <summary>
        /// Возвращает строковое представление объекта.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString()
        {
            return RawString;
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Сериализует объект в Json формат.
        /// </summary>
        /// <param name="obj">Объект.</param>
        /// <returns>Строка Json формата.</returns>
        public static string Serialize(object obj)
        {
            return Serializer.Json.Serialize(obj);
        }

        /// <summary>
        /// Десериализует строку Json формата.
        /// </summary>
        /// <remarks>
        /// При десериализации анонимных объектов нужно использовать метод: <see cref="Serializer.Json.Deserialize{T}(string,T)"/>.
        /// </remarks>
        /// <param name="jsonString">Строка Json формата.</param>
        /// <returns>Объект.</returns>
        public static object Deserialize(string jsonString)
        {
            var jsonObject = new Json(jsonString);
            return jsonObject.AsObject;
        }
        /// <summary>
        /// Поместить объект сериализованный в Json-строку в Json обертку.
        /// </summary>
        /// <param name="obj">Объект для обертки в Json.</param>
        /// <returns></returns>
        public static Json Wrap(object obj)
        {
            var strobj = Serialize(obj);
            return new Json(strobj);
        }
        #endregion

        #region Члены IDisposable

        protected virtual void Dispose(bool disposing, bool immediately)
        {
            lock (this)
            {
                if (disposed) return;

                if (disposing)
                {
                    if (RawStream != null)
                        RawStream.Close();
                }

                disposed = true;
            }
        }

        void IDisposable.Dispose()
        {            
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }
        ~Json()
        {
            Dispose(disposing: false, immediately: false);
        }
        protected bool disposed;
        #endregion
    }
}
