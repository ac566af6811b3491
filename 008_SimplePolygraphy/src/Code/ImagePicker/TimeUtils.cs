using System;

namespace SimplePolygraphy.Code.ImagePicker
{
    /// <summary>
    /// Static helper calls for calculation of miliseconds since 1970 year.
    /// </summary>
    public class TimeUtils
    {
        /// <summary>
        /// Miliseconds elapsed between two moments of time.
        /// </summary>
        /// <param name="d1">The early time.</param>
        /// <param name="d2">The later time.</param>
        /// <returns>Miliseconds elapsed from the early time to the later one.</returns>
        public static double MilliTimeStamp(DateTime d1, DateTime d2)
        {
            // Raw tick difference, ignoring DateTimeKind; negative when d2 is earlier. 10,000
            // ticks make one millisecond.
            return new TimeSpan(d2.Ticks - d1.Ticks).TotalMilliseconds;
        }

        /// <summary>
        /// Timestamp for current moment of time.
        /// </summary>
        /// <returns>Current miliseconds value.</returns>
        public static double MilliTimeStampNow()
        {
            // UtcNow is compared with an Unspecified-kind epoch by ticks alone, which gives
            // milliseconds since the Unix epoch in UTC.
            return MilliTimeStamp(GetUnixTimeStart(), DateTime.UtcNow);
        }

        /// <summary>
        /// Calculates miliseconds since 1970 to selected date.
        /// </summary>
        /// <param name="d">The target date.</param>
        /// <returns>The miliseconds value.</returns>
        public static double MilliTimeStampFromCompEra(DateTime d)
        {
            // Only d's ticks are used, so a local-time value is shifted by the server's offset
            // from UTC.
            return MilliTimeStamp(GetUnixTimeStart(), d);
        }

        private static DateTime GetUnixTimeStart()
        {
            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Server timezone offset in hours. 
        /// Otherwise, this can be calculated as server time - UTC.
        /// </summary>
        /// <returns>Time zone offset.</returns>
        public static int GetServerTimeZoneUtcOffset()
        {
            // BaseUtcOffset ignores daylight saving, and Hours drops the minutes, so a +05:30 zone
            // gives 5.
            return TimeZoneInfo.Local.BaseUtcOffset.Hours;
        }

        /// <summary>
        /// Json representation of miliseconds timestamp in UTC for current date.
        /// </summary>
        /// <returns>The json UTC date string for current moment of time.</returns>
        public static string MilliTimeStampNowJsonUtcString()
        {
            return JsonUtcDateString(MilliTimeStampNow());
        }

        /// <summary>
        /// Json representation of miliseconds timestamp.
        /// </summary>
        /// <param name="millis">Timestamp from server epoque.</param>
        /// <returns>UTC date string in Json format.</returns>
        public static string JsonUtcDateString(double millis)
        {
            var date = GetUnixTimeStart();
            // Rounds to whole seconds, so the fff part is always 000; Math.Round rounds halves to
            // even, so 2500 ms gives 2 s.
            date = date.AddSeconds(Math.Round(millis / 1000));
            // Quoted separators keep the output culture-independent; the date's kind is
            // Unspecified, so K adds no zone designator.
            return date.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffK");
        }
    }
}
