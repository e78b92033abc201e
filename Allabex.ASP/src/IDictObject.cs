using System;
using System.Collections.Generic;

namespace Allabex.ASP
{
    /// <summary>
    /// Представляет интерфейс коллекции Dictionary<string, object>, 
    /// добавляющий методы манипуляции наборами ключей.
    /// </summary>
    public interface IDictObject : IDictionary<string, object>, ICloneable
    {
        #region Public

        /// <summary>
        /// Returns the value stored under the given key.
        /// </summary>
        object Field(string field);

        /// <summary>
        /// Tells whether the key exists, so a stored null can be told apart from a missing key.
        /// </summary>
        bool HasField(string field);
        
        /// <summary>
        /// Выбирает значения определённых ключей и возвращает результирующее 
        /// подмножество в виде нового объекта.
        /// </summary>
        /// <param name="fields">Список ключей, из которых делается набор.</param>    
        IDictObject SelectFields(IList<string> fields);

        /// <summary>
        /// Рекомиллирует набор ключей в данном объекте в соответствии с переданным параметром.
        /// </summary>
        /// <param name="fields">Список ключей, определяющий набор ключей данного объекта.</param>
        void SetFields(IList<string> fields);

        /// <summary>
        /// Возвращает массив всех ключей из внутренней коллекции, в том же порядке, как при итерировании.
        /// </summary>
        /// <returns>Массив ключей.</returns>
        string[] GetFields();

        /// <summary>
        /// Возвращает массив всех значений из внутренней коллекции, в том же порядке, как при итерировании.
        /// </summary>
        /// <returns>Массив значений.</returns>
        object[] GetValues();

        #endregion
    }
}
