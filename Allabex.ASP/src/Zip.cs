namespace Allabex.ASP
{
    /// <summary>
    /// Режим сжатия данных.
    /// </summary>
    public enum Zip
    {
        Off = 0,  // Выключено.
        /// <summary>
        /// Auto leaves the choice to the sender.
        /// </summary>
        Auto,     // Автоматическое определение.
        On,       // Включено.
    }
}
