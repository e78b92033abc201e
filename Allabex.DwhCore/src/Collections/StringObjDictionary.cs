using System.Collections.Generic;

namespace Allabex.DwhCore.Collections
{
    /// <summary>
    /// Словарь объектов по строковому ключу (кэш картинок ResourceHelper).
    /// Все обращения идут под блокировкой, так как кэш общий для всех запросов.
    /// </summary>
    public class StringObjDictionary
    {
        private readonly Dictionary<string, object> m_items = new Dictionary<string, object>();

        /// <summary>
        /// Есть ли объект с указанным ключом
        /// </summary>
        public bool Contains(string key)
        {
            lock (m_items)
                return m_items.ContainsKey(key);
        }

        /// <summary>
        /// Объект по ключу; null, если ключа нет
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value;
                lock (m_items)
                    return m_items.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>
        /// Добавить объект. Ключ, уже добавленный другим запросом между Contains и Add, перезаписывается.
        /// </summary>
        public void Add(string key, object value)
        {
            lock (m_items)
                m_items[key] = value;
        }
    }
}
