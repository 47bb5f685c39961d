using System;
using System.Linq;

namespace SOLSALIA.Common.Utils
{
    /// <summary>
    /// Conversion of wall-clock times of a time zone.
    /// </summary>
    public static class TimeZoneExtensions
    {
        /// <summary>
        /// Converts the wall-clock time of <paramref name="zone"/> to UTC; in the ambiguous hour the flag chooses the daylight saving offset.
        /// </summary>
        public static DateTime ToUtc(this DateTime time, TimeZoneInfo zone, bool isDaylightSavingTime)
        {
            // An unspecified kind makes the value count as wall clock of zone, whatever Kind it
            // came with.
            var wallClock = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            // In the repeated hour the larger offset counts as daylight saving; otherwise the flag
            // is ignored.
            var offset = zone.IsAmbiguousTime(wallClock)
                ? (isDaylightSavingTime ? zone.GetAmbiguousTimeOffsets(wallClock).Max() : zone.GetAmbiguousTimeOffsets(wallClock).Min())
                : zone.GetUtcOffset(wallClock);
            return DateTime.SpecifyKind(wallClock - offset, DateTimeKind.Utc);
        }
    }
}
