using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.Utils
{
    /// <summary>
    /// Содержит методы для сериализации и десериализации объектов
    /// </summary>
    public class ObjectSerializer
    {
        #region Методы (5)
        #region Методы Public (5)
        /// <summary>
        /// Десериализует объект из буфера
        /// </summary>
        /// <param name="sourceBuffer">Буфер с инициализированным объектом</param>
        /// <param name="objectType">Тип объекта</param>
        /// <returns>Объект</returns>
        public static object Deserialize(byte[] sourceBuffer, Type objectType)
        {
            if (sourceBuffer == null)
            {
                throw new ArgumentNullException(string.Format("{0}", sourceBuffer), "Не инициализирован десериализуемый массив");
            }
            MemoryStream ms = new MemoryStream(sourceBuffer);
            return Deserialize(ms, objectType);

        }

        /// <summary>
        /// Сериализует объект в поток.
        /// </summary>
        /// <param name="serializedObject">Объект для сериализации</param>
        /// <returns>Поток с сериализованным объектом</returns>
        public static MemoryStream Serialize(object serializedObject)
        {
            if (serializedObject == null)
            {
                throw new ArgumentNullException(string.Format("{0}", serializedObject), "Не инициализирован сериализуемый объект.");
            }
            try
            {
                MemoryStream bodyStream = new MemoryStream();
                var formatter = new BinaryFormatter();
                bodyStream.Position = 0;
                formatter.Serialize(bodyStream, serializedObject);
                bodyStream.Position = 0;
                return bodyStream;
            }
            catch (Exception e)
            {
                Loggers.Main.Error("Ошибка сериализации объекта в поток.", e);
                throw;
            }

        }

        /// <summary>
        /// Десериализация объекта
        /// Гарантируется что позиция потока команды после этой операции будет равна позиции в самом начале
        /// </summary>
        /// <param name="deserializerStream">Объект для десериализации</param>
        /// <param name="objectType">Тип объекта</param>
        /// <returns>Команда</returns>
        public static object Deserialize(MemoryStream deserializerStream, Type objectType)
        {
            if (deserializerStream == null)
            {
                throw new ArgumentNullException(string.Format("{0}", deserializerStream), "Не инициализирован десериализуемый поток");
            }


            if (objectType == null)
            {
                throw new ArgumentNullException(string.Format("{0}", objectType), "Не инициализирован тип объекта");
            }

            try
            {
                var bf = new BinaryFormatter();
                deserializerStream.Position = 0;
                object ret = bf.Deserialize(deserializerStream);
                deserializerStream.Position = 0;
                return ret;
            }
            catch (Exception e)
            {
                Loggers.Main.ErrorFormat("Ошибка десериализации потока. [objectType: {0}], {1}", objectType, e);
                throw;
            }
        }

        /// <summary>
        /// Сериализует объект в поток. После чего позволяет сохранить его в файл
        /// </summary>
        /// <param name="filePath">Путь к файлу в который будет записан сериализованный объект</param>
        /// <param name="serializedObject">Объект, который необходимо сохранить</param>
        public static void Serialize(string filePath, object serializedObject)
        {
            if (serializedObject == null)
            {
                throw new ArgumentNullException(string.Format("{0}", serializedObject), "Не инициализирован сериализуемый объект");
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath", "Не инициализировано имя файла");
            }
            try
            {
                using (FileStream fs = File.Create(filePath))
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(fs, serializedObject);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Loggers.Main.ErrorFormat("Ошибка сериализации объекта. [filePath: {0}] {1}", filePath, e);
                throw;
            }
        }

        /// <summary>
        /// Десериализует файл в объект
        /// </summary>
        /// <param name="filePath">Путь к файлу который будет десериализован</param>
        /// <param name="objectType">Тип объекта</param>
        /// <returns>Объект</returns>
        public static object Deserialize(string filePath, Type objectType)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath", "Не инициализировано имя файла");
            }

            if (objectType == null)
            {
                throw new ArgumentNullException(string.Format("{0}", objectType), "Не определен тип объекта");
            }

            try
            {
                using (FileStream fs = File.OpenRead(filePath))
                {
                    var bf = new BinaryFormatter();
                    object ret = bf.Deserialize(fs);
                    fs.Close();
                    return ret;
                }
            }
            catch (Exception e)
            {
                Loggers.Main.ErrorFormat("Ошибка десериализации объекта. [filePath: {0}] [objectType: {1}] {2}", filePath, objectType, e);
                throw;
            }
        }
        #endregion Методы Public

        #endregion Методы
    }
}
