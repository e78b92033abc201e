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
        MENU
    }
}
