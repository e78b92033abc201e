using System;
using System.Configuration;

namespace Allabex.ASP.Core.Configuration
{
    /// <summary>
    /// Configuration element that can copy its values into another element or clone itself into a
    /// new one.
    /// </summary>
    public interface IConfigurationElement : ICloneable
    {
        #region Public

        /// <summary>
        /// Копирует значения элемента конфигурации в объект, 
        /// определённый параметром.
        /// </summary>
        /// <param name="settings">Объект для копирования.</param>
        void CopyTo(ConfigurationElementBase settings);

        /// <summary>
        /// Создаёт новый экземпляр объекта и копирует в него содержимое 
        /// элемента конфигурации.
        /// </summary>
        /// <returns>Копия объекта.</returns>
        ConfigurationElementBase Copy();

        #endregion
    }
}
