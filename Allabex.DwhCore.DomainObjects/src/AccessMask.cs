using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    /// <summary>
    /// Toolbar top buttons get TOOLBAR and their children get DEFAULT.
    /// </summary>
    public enum AccessMask
    {
        DEFAULT,
        VISIBLE,
        HIDDEN,
        DISABLED,
        TOOLBAR,
        NAVIGATOR,
        MENU,
        // Bits of the main menu items, which MainMenuHelper combines with '|'; above the values
        // before them, so no combination equals one of those.
        SHOW = 8,
        RUN = 16,
        SHOW_RO = 32
    }
}
