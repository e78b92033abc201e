using System;
using Allabex.Core.Caching.Local;
using Allabex.DwhCore.Utils;

namespace Allabex.DwhCore.DomainObjectsManagers.LocalCache
{
    /// <summary>
    /// Описывает класс получения локального кэша
    /// </summary>
    internal static class LocalCacheInstance
    {
        /// <summary>
        /// One cache shared by every Cache&lt;T&gt;, created on first use of this class. Its path
        /// comes from PathHelper.UserLocalCachePath, so entries are per user.
        /// </summary>
        private static Allabex.Core.Caching.Local.LocalCache<Object> localCache = new Allabex.Core.Caching.Local.LocalCache<Object>(PathHelper.UserLocalCachePath);

        /// <summary>
        /// Возвращает экземпляр локального кэша
        /// </summary>
        public static Allabex.Core.Caching.Local.LocalCache<Object> Instance
        {
            get { return localCache; }
        }
    }
}
