/*
 * Stores objects of one reference type T in a local store for that type, addressed by a
 * caller-supplied string key. Set first looks for an entry with the same key and reuses its object
 * id, so writing an existing key goes to the same id instead of adding a second entry. Get and
 * IsStored run the same equality lookup and use only the first match. The store is a static field,
 * so every instance for one T shares it.
 */
using System;
using Allabex.Core.Caching.Local;
using Allabex.DwhCore.Configuration.KSLocalSettingsProvider;
using System.Collections.Generic;

namespace Allabex.Core.Caching.Local
{
    public class ProfileStorageService<T> where T : class
    {
        /// <summary>
        /// Lookups match only on this attribute; the date attribute is written on every Set but
        /// nothing here reads it.
        /// </summary>
        private readonly string keyAttribute = "StorageKey";
        private readonly string dateAttribute = "StorageDateTime";

        private ObjectSearchCriteria CreateEqualCriteria(string key)
        {
            return new ObjectSearchCriteria(keyAttribute, "==", key);
        }

        private ObjectDescription CreateDescription(string key)
        {
            List<ObjectDescription> descriptions = ProfileStorageService<T>.storageCache.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });

            Guid id;
            // The first matching entry supplies the id; with no match a fresh Guid makes the write
            // a new entry.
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
            desc.Attributes.Add(dateAttribute, DateTime.Now);
            return desc;
        }

        /// <summary>
        /// Проверяет, есть ли объект указанным ключом в кэше
        /// </summary>
        /// <param name="key">ключ объекта</param>
        /// <returns>наличие или отсутствие объекта</returns>
        public bool IsStored(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта, при проверке кэша.");

            return storageCache.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) }).Count > 0;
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


            List<ObjectDescription> descriptions = storageCache.GetObjectDescriptionsByCriteria(new List<ObjectSearchCriteria> { CreateEqualCriteria(key) });
            // With no matching entry the result is null, since T is constrained to a reference
            // type.
            if (descriptions.Count > 0)
                return ProfileStorageService<T>.storageCache.Get(descriptions[0].ObjectId);
            else
                return default(T);
        }

        /// <summary>
        /// Добавляет объект в кэш
        /// </summary>
        /// <param name="sobject">объект</param>
        /// <param name="key">ключ объекта</param>
        public void Set(T sobject, string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Не задан ключ объекта, при проверке кэша.");

            if (sobject == null)
                throw new Exception("Не инициализирован объект, добавляемый в кэш.");

            ObjectDescription description = CreateDescription(key);

            storageCache.Add(sobject, ref description);
        }


        /// <summary>
        /// Static in a generic class means one store per closed type T, kept in a folder named
        /// after T's full name under the user local path; for T = string that folder is
        /// "System.String".
        /// </summary>
        private static LocalCache<T> storageCache =
            new LocalCache<T>(System.IO.Path.Combine(KSLocalFileSettingsProvider.UserLocalPath, typeof(T).FullName));
    }
}
