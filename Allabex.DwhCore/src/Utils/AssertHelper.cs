/*
 * Throws when a value is null, a condition is false or a string is null or empty. All three
 * methods are marked obsolete, so each call site gets a compiler warning.
 */
using System;

namespace Allabex.DwhCore.Utils
{
    public class AssertHelper
    {
        [Obsolete]
        public static void IsNull(object obj, String message)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(String.Format("{0}", obj), message);
            }
        }

        [Obsolete]
        public static void Assert(bool condition, String message)
        {
            if (!condition)
            {
                throw new Exception(message);
            }
        }

        [Obsolete]
        public static void IsNullOrEmpty(String obj, String message)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(String.Format("{0}", obj), message);
            }
            // Reached only for the empty string, since null was handled just above.
            if (String.IsNullOrEmpty(obj)) throw new ArgumentException("Строка пуста", "obj");
        }
    }
}
