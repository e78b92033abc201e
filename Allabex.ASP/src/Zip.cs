namespace Allabex.ASP
{
    /// <summary>
    /// Режим сжатия данных.
    /// </summary>
    public enum Zip
    {
        /// <summary>
        /// Auto leaves the choice to the sender.
        /// </summary>
        Off = 0,  // Выключено.
        Auto,     // Автоматическое определение.
        On,       // Включено.
    }
}
