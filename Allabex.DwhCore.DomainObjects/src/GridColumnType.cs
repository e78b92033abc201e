/*
 * Grid column kinds; the default value 0 is TextBox, not Unknown.
 */
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    public enum GridColumnType
    {
        TextBox,
        CheckBox,
        Unknown
    }
}
