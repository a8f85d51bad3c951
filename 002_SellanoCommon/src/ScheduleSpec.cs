/*
 * Parses recurring schedules and computes their run times. A spec is "I<seconds>", meaning repeat
 * every interval, or "HHMMI<seconds>", meaning repeat every interval aligned to a local time of
 * day; null gives a one-day interval with no time of day. Next takes the previous run time and a
 * time zone and returns the following run. First calls Next as if the previous run were one
 * interval plus ten seconds ago. GetValidTime moves a time forward in 30-minute steps until
 * TimeZoneInfo.ConvertTime stops throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace Sellano.Common
{
    public class ScheduleSpec
    {
        private int? _hour;

        private int _minute;

        /// <summary>
        /// The default interval is 86400 seconds, which is one day.
        /// </summary>
        private int _interval = 1 * 24 * 60 * 60;

        public static ScheduleSpec Parse(string txt)
        {
            var spec = new ScheduleSpec();
            if (txt == null)
            {
                return spec;
            }

            // Only a prefix of exactly four digits is accepted, so the 'I' sits at index 0 or 4
            // and idxI > 2 means a time of day was given. For example, "0630I3600" gives hour 6,
            // minute 30 and an interval of 3600. Hour and minute are not range-checked here.
            var pattern = new Regex("^(\\d{4})?I(\\d+)$");
            var match = pattern.Match(txt);
            if (match.Success == false)
            {
                throw new Exception("Invalid schedule specification: " + txt);
            }

            var idxI = txt.IndexOf('I');
            if (idxI > 2)
            {
                spec._hour = int.Parse(txt.Substring(0, 2));
                spec._minute = int.Parse(txt.Substring(2, 2));
            }

            spec._interval = int.Parse(txt.Substring(idxI + 1));

            return spec;
        }

        public override string ToString()
        {
            // Produces the form Parse reads, with hour and minute padded to two digits, for
            // example "0630I3600" or "I86400".
            return Hour == null ? "I" + _interval : string.Format("{0}{1}I{2}", Hour.Value.ToString("D2"), Minute.ToString("D2"), _interval);
        }

        public int? Hour
        {
            get { return _hour; }
        }

        public int Minute
        {
            get { return _minute; }
        }

        public DateTime Next(DateTime last, TimeZoneInfo timeZone)
        {
            if (Hour.HasValue == false)
            {
                last = last.AddSeconds(_interval);

                // it is possible that last did not fall into a valid hour, example:
                // timezone offset is moved forward 1 hour on a spring day, an hour is missing (2 AM to 3 AM)
                GetValidTime(ref last, timeZone);
                return last;
            }

            // The anchor is built on the previous run's calendar day in the target zone and then
            // converted to machine-local time. If the previous run falls before it, the anchor
            // moves back a day, so it is never after last.
            var timePrevLocal = GetValidTime(ref last, timeZone);

            // the offset of the scheduled day, which a daylight saving change may set apart from today's
            var offset = timeZone.GetUtcOffset(new DateTime(timePrevLocal.Year, timePrevLocal.Month, timePrevLocal.Day, Hour.Value, _minute, 0));
            var timeSpecDay = new DateTimeOffset(timePrevLocal.Year, timePrevLocal.Month, timePrevLocal.Day, Hour.Value, _minute, 0, 0, offset);
            var timeSpec = timeSpecDay.LocalDateTime;
            if (last < timeSpec)
            {
                timeSpec = timeSpec.AddDays(-1);
            }

            // Rounds down to whole intervals after the anchor, so the result is the first aligned
            // slot strictly after last. With anchor 06:00, interval 3600 and last 08:20: 8400 +
            // 3600 = 12000 seconds, truncated to 3 × 3600 = 10800, which gives 09:00. If last is
            // exactly 08:00, the result is also 09:00.
            var secsDiff = (last - timeSpec).TotalSeconds + _interval;
            var diffTrunc = Math.Truncate(secsDiff/_interval)*_interval;

            return timeSpec.AddSeconds(diffTrunc);
        }

        private DateTime GetValidTime(ref DateTime last, TimeZoneInfo timeZone)
        {
            DateTime res;
            while (true)
            {
                try
                {
                    res = TimeZoneInfo.ConvertTime(last, timeZone);
                    break;
                }
                catch (Exception)
                {
                    last = last.AddMinutes(30);
                }
            }

            return res;
        }

        /// <summary>
        /// For a spec without a time of day this returns the current time minus ten seconds.
        /// </summary>
        public DateTime First(TimeZoneInfo timeZone)
        {
            return Next(DateTime.Now.AddSeconds(-_interval - 10), timeZone);
        }
    }
}
