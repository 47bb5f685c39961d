/*
 * Parses fixed-position digit strings from the meter into DateTime values. Every year is 2000 plus
 * two digits. Non-digit text makes int.Parse throw, and impossible values make the DateTime
 * constructor throw.
 */
using System;
using System.IO;
using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public static class TimestampConversion
    {
        /// <summary>
        /// The first digit is a season flag. A flag of 2 means the digits are taken as UTC
        /// directly. Otherwise they are local time, converted with ToUtc, which is told whether the
        /// flag is 1. The rest is yyMMddHHmmss.
        /// </summary>
        public static DateTime ParseZSTs13(string rawDateTime)
        {
            int summerTime = int.Parse(rawDateTime.Substring(0, 1));
            int year = 2000 + int.Parse(rawDateTime.Substring(1, 2));
            int month = int.Parse(rawDateTime.Substring(3, 2));
            int day = int.Parse(rawDateTime.Substring(5, 2));
            int hour = int.Parse(rawDateTime.Substring(7, 2));
            int minute = int.Parse(rawDateTime.Substring(9, 2));
            int second = int.Parse(rawDateTime.Substring(11, 2));

            if (summerTime == 2)
            {
                return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
            }

            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local).ToUtc(TimeZoneInfo.Local, summerTime == 1);
        }

        /// <summary>
        /// yyMMddHHmmss, returned as local time with no conversion.
        /// </summary>
        public static DateTime ParseZST12(string rawDateTime)
        {
            int year = 2000 + int.Parse(rawDateTime.Substring(0, 2));
            int month = int.Parse(rawDateTime.Substring(2, 2));
            int day = int.Parse(rawDateTime.Substring(4, 2));
            int hour = int.Parse(rawDateTime.Substring(6, 2));
            int minute = int.Parse(rawDateTime.Substring(8, 2));
            int second = int.Parse(rawDateTime.Substring(10, 2));

            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }

        /// <summary>
        /// yyMMddHHmm. The seconds are set to 0.
        /// </summary>
        public static DateTime ParseZST10(string rawDateTime)
        {
            int year = 2000 + int.Parse(rawDateTime.Substring(0, 2));
            int month = int.Parse(rawDateTime.Substring(2, 2));
            int day = int.Parse(rawDateTime.Substring(4, 2));
            int hour = int.Parse(rawDateTime.Substring(6, 2));
            int minute = int.Parse(rawDateTime.Substring(8, 2));

            return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Local);
        }

        /// <summary>
        /// Both strings must be exactly 7 characters, otherwise InvalidDataException is thrown. The
        /// first character of each is skipped, and then yyMMdd and HHmmss are read.
        /// </summary>
        public static DateTime Parse(string date, string time)
        {
            if (date.Length != 7 || time.Length != 7)
                throw new InvalidDataException("Unsupported date/time format");

            int year = 2000 + int.Parse(date.Substring(1, 2));
            int month = int.Parse(date.Substring(3, 2));
            int day = int.Parse(date.Substring(5, 2));

            int hour = int.Parse(time.Substring(1, 2));
            int minute = int.Parse(time.Substring(3, 2));
            int second = int.Parse(time.Substring(5, 2));

            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }
    }
}
