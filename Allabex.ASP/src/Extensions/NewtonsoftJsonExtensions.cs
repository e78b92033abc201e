/*
 * Rebuilds an Exception chain from a JSON error object. It reads the Message string and recurses
 * into InnerException until that field holds a JSON null, so nested error objects become nested
 * InnerException values.
 */
#region Using directives

using System;
using Newtonsoft.Json.Linq;

#endregion

namespace Allabex.ASP.Extensions
{
    public static class NewtonsoftJsonExtensions
    {
        public static Exception GetException(this JToken jsonError)
        {
            Exception newError;
            string mess = (string)((JValue)jsonError["Message"]).Value;
            JToken innerError = jsonError["InnerException"];
            if (innerError is JValue && ((JValue)innerError).Value == null)
            {
                newError = new Exception(mess);
            }
            else
            {
                newError = new Exception(mess, GetException(innerError));
            }

            return newError;
        }
    }
}
