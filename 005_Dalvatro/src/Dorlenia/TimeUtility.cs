using System;

namespace Dorlenia
{
    /// <summary>
    /// Unix time stamps (seconds since 1970 UTC) and the date and time texts of logs and labels.
    /// </summary>
    public static class TimeUtility
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static ulong DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // Fractions of a second are dropped. ToUniversalTime takes a DateTime of unspecified
            // kind as local time.
            return (ulong)(dateTime.ToUniversalTime() - epoch).TotalSeconds;
        }

        /// <summary>
        /// Returns local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(ulong unixTimeStamp)
        {
            // AddSeconds throws if the result falls beyond DateTime's range.
            return epoch.AddSeconds(unixTimeStamp).ToLocalTime();
        }

        public static string FormatUnixTimeStamp(ulong unixTimeStamp)
        {
            return FormatDateTime(UnixTimeStampToDateTime(unixTimeStamp));
        }

        public static string FormatDateTime(DateTime dateTime)
        {
            // HH is the 24-hour clock. In a custom format, ':' is the culture's time separator.
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string FormatDate(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Hours:minutes:seconds, e.g. "01:02:03", and ".456" with the milliseconds.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan span, bool withMilliseconds = false)
        {
            TimeSpan d = span.Duration();
            // Hours are total, not wrapped at a day: 26 h 3 s gives "26:00:03". A negative span
            // takes the sign in front, so -90 s gives "-00:01:30".
            string text = (span < TimeSpan.Zero ? "-" : "") + string.Format("{0:00}:{1:00}:{2:00}", (int)d.TotalHours, d.Minutes, d.Seconds);
            return withMilliseconds ? text + "." + d.Milliseconds.ToString("000") : text;
        }

        public static string FormatTimeSpanSeconds(float seconds, bool withMilliseconds = false)
        {
            return FormatTimeSpan(TimeSpan.FromSeconds(seconds), withMilliseconds);
        }
    }
}
