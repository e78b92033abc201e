/*
 * Node display styles; ToolbarHelper maps style codes 5 and 0 to POPUP and BUTTONTOOL.
 */
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public enum UINodeStyle
    {
        DEFAULT,
        TEXTBOX,
        STATEBUTTON,
        LABEL,
        BUTTONTOOL,
        POPUP,
        SPLITTER,
        BUTTON
    }
}
