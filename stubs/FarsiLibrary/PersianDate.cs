// Stand-in for FarsiLibrary.Utils.PersianDate (no registry serves it for .NET Framework): a Persian
// (Solar Hijri) date built on System.Globalization.PersianCalendar.
using System;
using System.Globalization;

namespace FarsiLibrary.Utils
{
    /// <summary>
    /// Holds a Persian year, month and day; Now and ToGregorianDateTime convert through one shared
    /// PersianCalendar, giving midnight on return.
    /// </summary>
    public class PersianDate
    {
        private static readonly PersianCalendar Calendar = new PersianCalendar();

        public PersianDate(int year, int month, int day)
        {
            Year = year;
            Month = month;
            Day = day;
        }

        public int Year { get; }
        public int Month { get; }
        public int Day { get; }

        public static PersianDate Now
        {
            get
            {
                var now = DateTime.Now;
                return new PersianDate(Calendar.GetYear(now), Calendar.GetMonth(now), Calendar.GetDayOfMonth(now));
            }
        }

        public DateTime ToGregorianDateTime()
        {
            return Calendar.ToDateTime(Year, Month, Day, 0, 0, 0, 0);
        }
    }
}
