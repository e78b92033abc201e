using System;

namespace Allabex.ASP.Core.Collections
{
    /// <summary>
    /// Устанавливает минимальные требования ко всем объектам, участвующим
    /// в пользовательских коллекциях. 
    /// </summary>
    public interface ICollectionItem
    {
        #region Public

        /// <summary>
        /// Уникальный ключ элемента коллекции.
        /// </summary>
        /// <returns>String.</returns>
        string GetKey();
        #endregion
    }
}
