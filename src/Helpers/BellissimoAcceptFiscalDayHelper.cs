/*
 * Decides whether the organization accepts fiscal cheques at the current local time, using the
 * per-weekday lists of time ranges in a Bellissimo TimeInterval. The public extension picks
 * today's list by DayOfWeek. It passes that list and the current moment to a private parser, which
 * checks each range in turn.
 */
using Clients.Bellissimo.Models;
using System;
using System.Collections.Generic;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    public static class BellissimoAcceptFiscalDayHelper
    {
        /// <summary>
        /// Принимает ли организация чеки сегодня
        /// </summary>
        /// <param name="timeInterval"></param>
        /// <returns></returns>
        public static bool AcceptFiscalChequeToday(this TimeInterval timeInterval)
        {

            if (timeInterval is null)
            {
                return false;
            }

            // The clock is read once, so the weekday and the time of day that are checked come
            // from the same moment.
            var day = DateTime.Now;

            if (day.DayOfWeek == DayOfWeek.Monday)
            {
                if (timeInterval.Monday.ParseTimeRange(day))
                   return true;
            }

            if (day.DayOfWeek == DayOfWeek.Tuesday)
            {
                if (timeInterval.Tuesday.ParseTimeRange(day))
                    return true;
            }

            if (day.DayOfWeek == DayOfWeek.Wednesday)
            {
                if (timeInterval.Wednesday.ParseTimeRange(day))
                    return true;
            }

            if (day.DayOfWeek == DayOfWeek.Thursday)
            {
                if (timeInterval.Thursday.ParseTimeRange(day))
                    return true;
            }

            if (day.DayOfWeek == DayOfWeek.Friday)
            {
                if (timeInterval.Friday.ParseTimeRange(day))
                    return true;
            }

            if (day.DayOfWeek == DayOfWeek.Saturday)
            {
                if (timeInterval.Saturday.ParseTimeRange(day))
                    return true;
            }

            if (day.DayOfWeek == DayOfWeek.Sunday)
            {
                if (timeInterval.Sunday.ParseTimeRange(day))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Null or empty lists give false. Each entry must split on '-' into exactly two parts;
        /// entries with any other count are skipped. Each part is read by DateTime.Parse in the
        /// current culture, and a part that does not parse throws. Both bounds are exclusive: for
        /// "09:00-18:00", 12:30 matches, but exactly 09:00 or 18:00 does not. A range whose end is
        /// before its start, such as "22:00-02:00", never matches.
        /// </summary>
        private static bool ParseTimeRange(this List<string> IntervalList,System.DateTime date)
        {
            if (IntervalList == null || IntervalList.Count == 0)
            {
                return false;
            }

            foreach (var item in IntervalList)
            {
                var time = item.Split('-');
                if (time.Length == 2)
                {
                    var start = System.DateTime.Parse(time[0]).TimeOfDay;
                    var end = System.DateTime.Parse(time[1]).TimeOfDay;
                    if (date.TimeOfDay > start && date.TimeOfDay < end)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
