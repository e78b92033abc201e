using System.Collections;
using System.Collections.Generic;

namespace Allabex.ASP.Core.Extensions
{
    /// <summary>
    /// Расширения для словарей параметров
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Добавить все элементы словаря <paramref name="items"/>
        /// </summary>
        public static void AddRange( this IDictionary<string, object> dictionary, IDictionary items )
        {
            foreach (DictionaryEntry item in items)
                dictionary.Add( (string)item.Key, item.Value );
        }

        /// <summary>
        /// Представить словарь объектом Json
        /// </summary>
        public static Json ToJson( this IDictionary<string, object> dictionary )
        {
            return Json.Wrap( dictionary );
        }
    }
}
