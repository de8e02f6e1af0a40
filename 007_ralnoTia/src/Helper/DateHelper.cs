using System;
using System.Collections.Generic;

namespace ralnoTia.Helper
{
    public static class DateHelper
    {
        /// <summary>
        /// Every day from start to end, both included, each at midnight; empty when end is earlier.
        /// </summary>
        public static DateTime[] GetAllDays(DateTime start, DateTime end)
        {
            List<DateTime> days = new List<DateTime>();
            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1)) days.Add(day);
            return days.ToArray();
        }
    }
}
