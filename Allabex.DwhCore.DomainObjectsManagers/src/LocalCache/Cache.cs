/*
 * Caches objects by string key in the single LocalCache<Object> held by LocalCacheInstance, so
 * Cache<T> for every T reads and writes one shared store. Each entry's description carries the key
 * and the time it was added. Add reuses the object id of an existing entry with the same key. Get,
 * GetCachedDate and Remove first call IsCached and then repeat the same equality lookup, using
 * only the first match. RemoveLike deletes every entry that a LIKE criterion returns, and the
 * static Clear empties the whole shared store.
 */
using System;
using System.Collections.Generic;
using Allabex.Core.Caching;
using Allabex.Core.Caching.Local;


namespace Allabex.DwhCore.DomainObjectsManagers.LocalCache
{
    /// <summary>
    /// Описывает класс кэширования объекта различного типа
    /// </summary>
    /// <typeparam name="T">Тип кэшируемого объекта</typeparam>
    public class Cache<T> where T : class
    {
        /// <summary>
        /// Every Cache&lt;T&gt; reads this property, so keys share one namespace across all types;
        /// the same key from two types points at one entry.
        /// </summary>
        private Allabex.Core.Caching.Local.LocalCache<Object> LocalCacheObj
        {
            get{return LocalCacheInstance.Instance;}
        }

        /// <summary>
        /// These attribute names differ from the ones ProfileStorageService writes, so its lookups
        /// do not match entries written here.
        /// </summary>
        private readonly string keyAttribute = "CacheKey";
        private readonly string dateAttribute = "CacheDateTime";

        private ObjectSearchCriteria CreateEqualCriteria(string key)
        {
            return new ObjectSearchCriteria(keyAttribute, "==", key);
        }

        /// <summary>
        /// Only the operator differs from CreateEqualCriteria; how the pattern is matched is left
        /// to LocalCache.
        /// </summary>
        private ObjectSearchCriteria CreateLikeCriteria(string key)
        {
            return new ObjectSearchCriteria(keyAttribute, "LIKE", key);
        }

        private ObjectDescription CreateDescription(string key)
        {
            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });

            Guid id;
            // Reusing the first matching id makes a repeated Add target the existing entry rather
            // than create a second one.
            if (descriptions.Count > 0)
            {
                id = descriptions[0].ObjectId;
            }
            else
            { 
                id = Guid.NewGuid();
            }


            ObjectDescription desc = new ObjectDescription(id);
            desc.Attributes.Add(keyAttribute, key);
            // The time is local DateTime.Now, and GetCachedDate returns it later.
            desc.Attributes.Add(dateAttribute, DateTime.Now);
            return desc;
        }

        /// <summary>
        /// Проверяет, есть ли объект указанным ключом в кэше
        /// </summary>
        /// <param name="key">ключ объекта</param>
        /// <returns>наличие или отсутствие объекта</returns>
        public bool IsCached(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта, при проверке кэша.");
           
            // True when at least one description matches the key exactly.
            return LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) }).Count > 0;
        }

        /// <summary>
        /// Добавляет объект в кэш
        /// </summary>
        /// <param name="key">ключ объекта</param>
        /// <param name="item">объект</param>
        public void Add(string key, T item)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта, при проверке кэша.");

            if (item == null)
                throw new Exception("Не инициализирован объект, добавляемый в кэш.");

            // A new description is built on every Add, so the stored date is the time of the
            // latest Add.
            ObjectDescription description = CreateDescription(key);

            LocalCacheObj.Add(item, ref description);
        }


        /// <summary>
        /// Получает объект из кэша
        /// </summary>
        /// <param name="key">ключ</param>
        /// <returns>объект из кэша</returns>
        public T Get(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("При получении объекта из кэша, не задан ключ объекта.");

            // Unlike ProfileStorageService.Get, a missing key throws here rather than returning
            // null.
            if (!IsCached(key))
                throw new Exception("Невозможно получить объект из кэша.");

            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });
            // The cast with as yields null when the stored entry is not a T, for example one added
            // through a Cache of another type under the same key.
            if (descriptions.Count > 0)
                return LocalCacheObj.Get(descriptions[0].ObjectId) as T;
            else
                return default(T);
        }

        /// <summary>
        /// Получение даты помещения объекта в кэш
        /// </summary>
        /// <param name="key">ключ объекта</param>
        /// <returns>дата помещения объекта в кэш</returns>
        public DateTime GetCachedDate(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("При получении объекта из кэша, не задан ключ объекта.");

            // A missing key throws; DateTime.MinValue comes back only when an entry exists but has
            // no date attribute.
            if (!IsCached(key))
                throw new Exception("Невозможно получить объект из кэша.");


            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });
            if(descriptions.Count >0)
            {
                if(descriptions[0].Attributes.ContainsKey(dateAttribute))
                    return (DateTime)descriptions[0].Attributes[dateAttribute];
                else
                    return DateTime.MinValue;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Удаляет объект из кэша
        /// </summary>
        /// <param name="key">ключ объекта</param>
        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта при удалении из кэша");

            // Removing a key that is not present does nothing and raises no error.
            if (!IsCached(key))
                return;

            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });
            // Only the first matching entry is removed.
            if (descriptions.Count > 0)
                LocalCacheObj.Remove(descriptions[0].ObjectId);
        }

        /// <summary>
        /// Удаление из кэша записей которые совпадают с шаблоном
        /// </summary>
        /// <param name="key">часть ключа объекта</param>
        public void RemoveLike(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта при удалении из кэша");

            // Every description the LIKE criterion returns is removed, so one call can delete many
            // entries.
            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateLikeCriteria(key) });
            foreach (ObjectDescription description in descriptions)
            {
                LocalCacheObj.Remove(description.ObjectId);
            }

        }

        /// <summary>
        /// Удаление из кэша записей которые совпадают с шаблоном
        /// </summary>
        /// <param name="key_part1">первая часть ключа объекта</param>
        /// <param name="key_part2">вторая часть ключа объекта</param>
        public void RemoveLike(string key_part1, string key_part2)
        {
            // Only key_part1 is checked for null or empty.
            if (string.IsNullOrEmpty(key_part1))
                throw new Exception("Не задан ключ объекта при удалении из кэша");

            // Both LIKE criteria go in one list; how LocalCache combines them decides which
            // entries are removed.
            List<ObjectDescription> descriptions = LocalCacheObj.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateLikeCriteria(key_part1), CreateLikeCriteria(key_part2) });
            foreach (ObjectDescription description in descriptions)
            {
                LocalCacheObj.Remove(description.ObjectId);
            }

        }

        /// <summary>
        /// Очищает кэш
        /// </summary>
        public static void Clear()
        {
            // Static and not tied to T, so it clears the shared store, including entries added
            // through other Cache types.
            LocalCacheInstance.Instance.Clear();
        }
    }
}
