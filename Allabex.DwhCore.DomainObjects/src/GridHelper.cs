/*
 * Passes the document type, grid name and settings text, taken from arguments 0 to 2, to
 * QueryHelper.SetObjectPropertyValue2. Returns OK once that call completes without throwing.
 */
using Allabex.DwhCore.Data;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.Utils;
using System.Xml.Serialization;

namespace Allabex.DwhCore.DomainObjects
{
    public class GridHelper
    {
        public object SaveGridSettings(CommandArguments arguments)
        {
            // All three arguments must be strings or null; any other type makes these casts throw.
            string docType = (string)arguments[0];
            string gridName = (string)arguments[1];
            string gridSettings = (string)arguments[2];

            QueryHelper.SetObjectPropertyValue2(arguments.ConnectionString, arguments.CommandTimeout, docType, gridName, gridSettings);

            return "OK";
        }

    }
}
