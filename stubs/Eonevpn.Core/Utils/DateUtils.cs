/*
 * Stand-in for the core library's date helpers (Eonevpn.Core.Utils): the API's date strings read as
 * local times and shown the way the pages show them.
 */
using System;
using System.Globalization;

namespace Eonevpn.Core.Utils
{
    public static class DateUtils
    {
        private static DateTime? Parse(string? date) =>
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var value)
                ? value
                : null;

        /// <summary>
        /// A missing or unreadable date counts as expired.
        /// </summary>
        public static bool IsExpired(string? date) => !(Parse(date) is DateTime end) || end <= DateTime.Now;

        /// <summary>
        /// The time left, e.g. "12일 3시간 20분", or "12일" without time; "-" when past.
        /// </summary>
        public static string GetRemainTime(string? date, bool withTime = true)
        {
            if (!(Parse(date) is DateTime end) || end <= DateTime.Now) return "-";
            var left = end - DateTime.Now;
            return withTime ? $"{left.Days}일 {left.Hours}시간 {left.Minutes}분" : $"{left.Days}일";
        }

        public static string ToFormat(string? date, string format) =>
            Parse(date)?.ToString(format, CultureInfo.InvariantCulture) ?? "-";

        /// <summary>
        /// Whether the date lies within the last <paramref name="days"/> days.
        /// </summary>
        public static bool IsNewContent(string? date, int days = 3) =>
            Parse(date) is DateTime reg && reg > DateTime.Now.AddDays(-days);
    }
}
