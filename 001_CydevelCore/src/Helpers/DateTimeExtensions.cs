/*
 * Extension helpers that format times and month names with the current culture and map DayOfWeek
 * to an index that starts on Monday.
 */
using System;
using System.Globalization;

namespace Cydevel.Core.Helpers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Uses the "t" short-time pattern of the current formatting culture, while the month-name
        /// helpers use CurrentUICulture.
        /// </summary>
        public static string ToShortTimeString(this DateTime dateTime)
        {
            return dateTime.ToString("t", DateTimeFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Monday (1) gives 0 and Saturday (6) gives 5; Sunday (0) is handled separately because 0
        /// − 1 would give −1, so it becomes 6.
        /// </summary>
        public static int GetRussianDayOfWeek(this DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                    case DayOfWeek.Sunday:
                        return 6;
                    default:
                        return (int)dayOfWeek - 1;
            }
        }

        public static string ToMonthName(this DateTime dateTime)
        {
            return CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(dateTime.Month);
        }

        public static string ToShortMonthName(this DateTime dateTime)
        {
            return CultureInfo.CurrentUICulture.DateTimeFormat.GetAbbreviatedMonthName(dateTime.Month);
        }
    }
}
