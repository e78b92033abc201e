using Allabex.Core.Caching.Local;

namespace Allabex.Core.Caching.Local
{
    public class UserFileStorageService
    {

        /// <summary>
        /// Получение сохраненного объекта
        /// </summary>
        /// <typeparam name="T">Тип</typeparam>
        /// <param name="key">Ключ объекта</param>
        /// <returns>сохраненный объект</returns>
        public T Get<T>(string key) where T : class
        {
            // Each call creates a new service object, but the storage it reads is static per T, so
            // nothing is lost between calls.
            ProfileStorageService<T> storage = new ProfileStorageService<T>();
            // Returns null when nothing is stored under the key. Unlike Cache<T>.Get, it does not
            // throw.
            return storage.Get(key);
        }

        /// <summary>
        /// Добавление объекта в "кэш"
        /// </summary>
        /// <typeparam name="T">Тип</typeparam>
        /// <param name="sobject">Объект</param>
        /// <param name="key">ключ</param>
        public void Set<T>(T sobject, string key) where T : class
        {
            ProfileStorageService<T> storage = new ProfileStorageService<T>();
            // Writing to an existing key replaces that object because the service reuses its
            // ObjectId.
            storage.Set(sobject, key);
        }
    }
}
