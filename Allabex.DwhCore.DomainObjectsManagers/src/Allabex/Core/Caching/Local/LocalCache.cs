using System;
using System.Collections.Generic;
using System.IO;
using Allabex.DwhCore.Utils;

namespace Allabex.Core.Caching.Local
{
    /// <summary>
    /// Файловый кэш объектов в папке folder: для каждого объекта файл &lt;ObjectId&gt;.obj с самим
    /// объектом и файл &lt;ObjectId&gt;.desc с его описанием (оба сериализуются ObjectSerializer).
    /// Описания читаются из папки при создании и держатся в памяти. Экземпляры статические и
    /// общие для потоков, поэтому все операции идут под блокировкой.
    /// </summary>
    /// <typeparam name="T">Тип объектов кэша</typeparam>
    public class LocalCache<T> where T : class
    {
        private const string ObjectExtension = ".obj";
        private const string DescriptionExtension = ".desc";

        private readonly string folder;
        private readonly Dictionary<Guid, ObjectDescription> descriptions = new Dictionary<Guid, ObjectDescription>();

        public LocalCache(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(folder, "*" + DescriptionExtension))
            {
                var description = (ObjectDescription)ObjectSerializer.Deserialize(file, typeof(ObjectDescription));
                descriptions[description.ObjectId] = description;
            }
        }

        private string FilePath(Guid id, string extension)
        {
            return Path.Combine(folder, id.ToString() + extension);
        }

        /// <summary>
        /// Описания объектов, для которых выполняются все условия
        /// </summary>
        public List<ObjectDescription> GetObjectDescriptionsByCriteria(List<ObjectSearchCriteria> criteria)
        {
            var result = new List<ObjectDescription>();
            lock (descriptions)
            {
                foreach (ObjectDescription description in descriptions.Values)
                {
                    if (criteria.TrueForAll(c => c.IsMatch(description)))
                        result.Add(description);
                }
            }
            return result;
        }

        /// <summary>
        /// Помещает объект в кэш; объект с тем же ObjectId заменяется вместе с описанием
        /// </summary>
        public void Add(T item, ref ObjectDescription description)
        {
            lock (descriptions)
            {
                ObjectSerializer.Serialize(FilePath(description.ObjectId, ObjectExtension), item);
                ObjectSerializer.Serialize(FilePath(description.ObjectId, DescriptionExtension), description);
                descriptions[description.ObjectId] = description;
            }
        }

        /// <summary>
        /// Объект по идентификатору; null, если его нет в кэше
        /// </summary>
        public T Get(Guid id)
        {
            lock (descriptions)
            {
                if (!descriptions.ContainsKey(id))
                    return null;
                return (T)ObjectSerializer.Deserialize(FilePath(id, ObjectExtension), typeof(T));
            }
        }

        /// <summary>
        /// Удаляет объект из кэша
        /// </summary>
        public void Remove(Guid id)
        {
            lock (descriptions)
            {
                File.Delete(FilePath(id, DescriptionExtension));
                File.Delete(FilePath(id, ObjectExtension));
                descriptions.Remove(id);
            }
        }

        /// <summary>
        /// Удаляет из кэша все объекты
        /// </summary>
        public void Clear()
        {
            lock (descriptions)
            {
                foreach (Guid id in new List<Guid>(descriptions.Keys))
                    Remove(id);
            }
        }
    }
}
