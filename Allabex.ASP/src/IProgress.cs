using System;

namespace Allabex.ASP
{
    /// <summary>
    /// Экземпляр любого класса, реализующего интерфейс IProgress, содержит информацию
    /// о процессе выполнения специфической функции.
    /// </summary>
    public interface IProgress
    {
        #region Public

        /// <summary>
        /// Процент завершения выполняемого процесса.
        /// </summary>
        int Percent
        {
            // Percentage of completion, expected in the range 0 to 100.
            get;
            set;            
        }
        #endregion
    }
}
