using System;

namespace Lanratra.AutoUpdate.Base.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Values within a day of DateTime.MinValue or MaxValue become that value in UTC, so that
        /// converting them to UTC for JSON cannot run out of range.
        /// </summary>
        public static DateTime TrimMinMax(this DateTime value)
        {
            if (value < DateTime.MinValue.AddDays(1))
                return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
            if (value > DateTime.MaxValue.AddDays(-1))
                return DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
            return value;
        }
    }
}
