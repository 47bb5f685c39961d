/*
 * Static extension helpers: deep copies through a JSON round trip, case-insensitive enum parsing,
 * conversions between Unix seconds, DateTime and a fixed date-string format, snapping a time to a
 * raster, hex encoding, decoding and validation, and little-endian packing of uint and ushort. The
 * methods share no state except the date format constant, which lets AsDateString and
 * FromDateTimeString round-trip. SanitizeHexString chains IsHexString, FromHexString and
 * AsHexString to turn loose input into uppercase, separator-free hex of a fixed byte count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace LoRaLib
{
    public static class DataExtensions
    {
        /// <summary>
        /// Only members Json.NET serializes with default settings carry over, and the result is a
        /// new object graph rather than shared references.
        /// </summary>
        public static T CloneJson<T>(this T source)
        {
            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null)) return default(T);

            // initialize inner objects individually
            // for example in default constructor some list property initialized with some values,
            // but in 'source' these items are cleaned -
            // without ObjectCreationHandling.Replace default constructor values will be added to result
            var deserializeSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

            // Serialize the source object
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), deserializeSettings);
        }

        public static T ParseEnum<T>(this string value)
        {
            // Matching ignores case; an unknown name makes Enum.Parse throw.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Shared by AsDateString and FromDateTimeString so one parses what the other writes, down
        /// to milliseconds.
        /// </summary>
        private const string dateformatString = "yyyyMMdd_HHmmss_fff";

        public static DateTime FromUnixSecondTimestamp(this long unixTimeStamp)
        {
            // The result has Kind Utc.
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).UtcDateTime;
        }

        public static string AsDateString(this DateTime time)
        {
            return time.ToString(dateformatString);
        }

        public static DateTime FromDateTimeString(this string dateString)
        {
            // AssumeUniversal makes the parser read the text as UTC rather than local time.
            return DateTime.ParseExact(dateString, dateformatString, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal);
        }

        public static long AsUnixSecondTimestamp(this DateTime time)
        {
            // The DateTimeOffset constructor goes by the DateTime's Kind, so an Unspecified value
            // is read as local time.
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Steps through the raster from UTC midnight of the time's day and returns the first step
        /// within half a raster; e.g. at 10:07 with 15 minutes, the step 10:00 is 7 minutes away
        /// (at most 7.5) and is returned. If no step matches before the day ends, the input time is
        /// returned unchanged.
        /// </summary>
        public static DateTime GetClosestInRaster(this DateTime time, TimeSpan raster)
        {
            var allTimesInRaster = new List<DateTime>();
            // Built from the date parts with Kind Utc, whatever Kind the input has.
            var entryDayBeginning = new DateTime(time.Year, time.Month, time.Day, 00, 00, 00, DateTimeKind.Utc);
            DateTime lastRasterStep = entryDayBeginning;
            var dayOfFirstRaster = entryDayBeginning.Day;
            allTimesInRaster.Add(entryDayBeginning);
            // Stops once adding the raster crosses into the next calendar day.
            while (entryDayBeginning.Day == dayOfFirstRaster)
            {
                entryDayBeginning = entryDayBeginning.Add(raster);
                if ((time - entryDayBeginning).Duration() <= raster / 2)
                {
                    return entryDayBeginning;
                }

                // Checks the previous step, which is how midnight itself can be chosen on the
                // first pass.
                if ((time - lastRasterStep).Duration() <= raster / 2)
                {
                    return lastRasterStep;
                }

                lastRasterStep = entryDayBeginning;
            }

            return time;
        }

        public static string AsHexString(this byte[] dataBytes, int limitLength = int.MaxValue)
        {
            if (dataBytes == null) return string.Empty;
            // Each byte becomes two uppercase hex digits; e.g. 0A FF 01 with limit 2 gives
            // "0AFF...".
            var outp = string.Join("", dataBytes.Take(limitLength).Select(s => string.Format("{0:X2}", s)));
            return dataBytes.Length > limitLength ? outp + "..." : outp;
        }

        public static byte[] FromHexString(this string hexString)
        {
            // Strips common separators and 0x prefixes so formats like "0A-FF" or "0x0A, 0xFF"
            // parse alike.
            hexString = hexString.Replace(" ", string.Empty);
            hexString = hexString.Replace("-", string.Empty);
            hexString = hexString.Replace(",", string.Empty);
            hexString = hexString.Replace("0x", string.Empty);
            hexString = hexString.Replace("\n", string.Empty);
            hexString = hexString.Replace("\r", string.Empty);
            hexString = hexString.Replace("\t", string.Empty);
            // Parses two characters at each even index; an odd length or a non-hex character
            // throws.
            return Enumerable.Range(0, hexString.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hexString.Substring(x, 2), 16)).ToArray();
        }

        public static bool IsHexString(this string input)
        {
            try
            {
                // Empty input yields zero bytes and counts as not hex; any parse exception also
                // gives false.
                return input.FromHexString().Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string SanitizeHexString(this string input, int expectedLengthInBytes)
        {
            if (!input.IsHexString())
            {
                throw new ArgumentException("Input string is not a HEX string");
            }

            var hex = input.FromHexString();
            if (hex.Length != expectedLengthInBytes)
            {
                throw new ArgumentException(
                    $"Hex string should contain {expectedLengthInBytes} bytes but has {hex.Length} bytes.");
            }

            // Returns the bytes re-encoded, uppercase and without separators.
            return hex.AsHexString();
        }

        public static byte[] ConvertToBytes(this uint input, int len = 4)
        {
            var bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                // Little-endian: 0x12345678 gives 78 56 34 12; a len below 4 drops the high bytes.
                bytes[i] = (byte) (input >> i * 8);
            }

            return bytes;
        }

        public static uint ConvertToUint(this byte[] input, int len = 4)
        {
            // At least len bytes are required; any bytes past len are ignored.
            if (input.Length < len)
            {
                throw new ArgumentOutOfRangeException();
            }

            uint value = 0;
            int pos = 0;
            for (int i = 0; i < len; i++)
            {
                // Byte i fills bits 8i to 8i+7, undoing ConvertToBytes.
                value |= (uint) input[pos++] << (i * 8);
            }

            return value;
        }

        public static bool IsBitSet(this byte value, int bit)
        {
            // Bit 0 is the least significant; e.g. 0x05 has bit 2 set.
            return (value & (1 << bit)) != 0;
        }

        public static byte SetOrUnsetBit(this byte value, bool set, int bit)
        {
            // e.g. 0x05 with set false and bit 0 gives 0x04.
            return set ? (byte)(value | (1 << bit)) : (byte)(value & ~(1 << bit));
        }

        public static byte[] ConvertToBytes(this ushort input)
        {
            var bytes = new byte[2];
            // Low byte first: 0x1234 gives 34 12.
            bytes[0] = (byte) (input);
            bytes[1] = (byte) (input >> 8);
            return bytes;
        }

        public static ushort ConvertToUshort(this byte[] input)
        {
            // Exactly two bytes are accepted, unlike ConvertToUint, which tolerates longer input.
            if (input.Length != 2)
            {
                throw new ArgumentOutOfRangeException();
            }

            ushort value = 0;
            int pos = 0;
            value |= (input[pos++]);
            value |= (ushort) (input[pos++] << 8);
            return value;
        }

        public static uint AsUnixTime(this DateTime dateTime)
        {
            // Converts to UTC first, and the cast drops fractional seconds.
            return (uint) dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                .TotalSeconds;
        }
    }
}
