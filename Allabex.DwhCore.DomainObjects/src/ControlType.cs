/*
 * Kinds of form controls; Unknown is last, so the default value 0 is TextBox.
 */
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public enum ControlType
    {
        TextBox,
        CheckBox,
        ComboBox,
        NumericEdit,
        GroupBox,
        DateTimeEdit,
        Label,
        Grid,
        GridColumn,
        Unknown
    }
}
