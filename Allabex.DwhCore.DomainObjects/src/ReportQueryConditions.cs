/*
 * Carries a report's date range and two text fields. Each date can be reached three ways, all
 * sharing one field: the public field, a DateTime property, and a yyyyMMdd string property.
 */
using System;
using Allabex.DwhCore.Logging;

namespace Allabex.DwhCore.DomainObjects
{
    #region отчет

    [Serializable]
    public class ReportQueryConditions
    {
        public DateTime datebegin;
        public DateTime dateend;
        public string images;
        public string snames;

        public DateTime dt_Datebegin
        {
            get { return datebegin; }
            set { datebegin = value; }
        }

        public DateTime dt_Dateend
        {
            get { return dateend; }
            set { dateend = value; }
        }

        public string st_Datebegin
        {
            // The year is written as four digits and the month and day as two each, eight digits
            // in all.
            get { return String.Format("{0:D4}{1:D2}{2:D2}", datebegin.Year, datebegin.Month, datebegin.Day); }
            set
            {
                try
                {
                    // Reads the digits at positions 0-3, 4-5 and 6-7, and ignores anything after
                    // the eighth character. Null, short or non-numeric text, or an impossible day,
                    // lands in the catch.
                    datebegin = new DateTime(Int32.Parse(value.Substring(0, 4)), Int32.Parse(value.Substring(4, 2)),
                        Int32.Parse(value.Substring(6, 2)));
                }
                catch (Exception ex)
                {
                    Loggers.Main.Error("Не удалось распознать формат даты, задано значение поумолчанию: " + ex.Message);
                    // An unreadable begin date falls back to MinValue, just as an unreadable end
                    // date falls back to MaxValue, which leaves that side of the range open.
                    datebegin = DateTime.MinValue;
                }
            }
        }

        public string st_Dateend
        {
            get { return String.Format("{0:D4}{1:D2}{2:D2}", dateend.Year, dateend.Month, dateend.Day); }
            set
            {
                try
                {
                    dateend = new DateTime(Int32.Parse(value.Substring(0, 4)), Int32.Parse(value.Substring(4, 2)),
                        Int32.Parse(value.Substring(6, 2)));
                }
                catch (Exception ex)
                {
                    Loggers.Main.Error("Не удалось распознать формат даты, задано значение поумолчанию: " + ex.Message);
                    dateend = DateTime.MaxValue;
                }
            }
        }
    }

    #endregion
}
