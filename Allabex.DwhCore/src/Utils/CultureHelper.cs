/*
 * Snapshots the culture of the thread that first touches this class, with the decimal separator
 * forced to a dot, and can install that snapshot on the calling thread.
 */
using System;
using System.Threading;
using System.Globalization;

namespace Allabex.DwhCore.Utils
{
    public static class CultureHelper
    {
        public static readonly CultureInfo CultureInfo;

        static CultureHelper()
        {
            // Clone gives a writable copy, since the thread's culture may be read-only and
            // changing its separator would throw.
            CultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            CultureInfo.NumberFormat.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Метод для предотвращения ошибок преобразования StringToNumeric и обратно.
        /// (из-за записи децимального разделителя как "запятая" в некоторых регионах) 
        /// </summary>
        public static void SetDecimalSeparatorToDot()
        {
            try
            {
                // Changes only the calling thread, and only when its separator is not already a
                // dot.
                if (NumberFormatInfo.CurrentInfo.NumberDecimalSeparator != ".")
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ShowAndLogError("Ошибка при задании региональных настроек.", ex);
            }

        }
    }
}
