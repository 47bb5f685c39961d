/*
 * Turns readout lines of the form id(value*unit)(timestamp) into RegisterValue objects. Convert
 * reads lines until the end or a lone "!". ParseLineInternal splits each line at the brackets,
 * then ParseObis builds the id, GetValue and GetUnit split the value at '*', ParseValue stores a
 * scaled number or text, a fallback unit is applied, and an optional third field becomes the
 * timestamp. Date and time registers stay text so that GetTimestamp(list) can later combine them
 * into one DateTime. Subclasses override ParseObis and ParseValue for their own id and value
 * formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SOLSALIA.Common.Units;
using SOLSALIA.Common.Utils;
using SOLSALIA.Metering.Base.Data;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public class ListConversionBase : IListConversion
    {
        public virtual RegisterValue[] Convert(MemoryStream stream)
        {
            // CountLines rewinds the stream before and after counting, so the reader below starts
            // at position 0.
            List<RegisterValue> list = new List<RegisterValue>(CountLines(stream));
            StreamReader reader = new StreamReader(stream);
            while (true)
            {
                string currentLine = reader.ReadLine();
                if (currentLine == null || currentLine == "!")
                    break;

                RegisterValue tmp = ParseLine(currentLine);
                if (tmp != null)
                    list.Add(tmp);
            }
            return list.ToArray();
        }

        public DateTime GetTimestamp(IList<RegisterValue> list)
        {
            // The date register is the first with C.D.E = 0.9.2 and the time register the first
            // with 0.9.1. A and B are not compared.
            var dateItem = list.FirstOrDefault(i => (i.Id.C == 0 && i.Id.D == 9 && i.Id.E == 2));
            var timeItem = list.FirstOrDefault(i => (i.Id.C == 0 && i.Id.D == 9 && i.Id.E == 1));
            // Both registers must be present and hold text, which ParseValue guarantees for these
            // ids. Otherwise the result is MinValue.
            if (dateItem == null || timeItem == null)
                return DateTime.MinValue;

            string timeString = timeItem.Value as string;
            string dateString = dateItem.Value as string;
            if (timeString == null || dateString == null)
                return DateTime.MinValue;

            // Accepts yyyy-MM-dd, yyyyMMdd or yyMMdd. A two-digit year is placed in 2000 to 2099.
            // Any other layout gives MinValue.
            Match matchDate = Regex.Match(dateString, @"^(?<y>\d{4})-(?<m>\d{2})-(?<d>\d{2})$|^(?<y>\d{4})(?<m>\d{2})(?<d>\d{2})$|^(?<y>\d{2})(?<m>\d{2})(?<d>\d{2})$");
            if (!matchDate.Success)
                return DateTime.MinValue;

            int year = int.Parse(matchDate.Groups["y"].Value);
            int month = int.Parse(matchDate.Groups["m"].Value);
            int day = int.Parse(matchDate.Groups["d"].Value);
            if (year < 100)
                year += 2000;

            // Accepts HH:mm:ss or HHmmss. Digits out of range, such as hour 25, make the DateTime
            // constructor throw instead of returning MinValue.
            Match matchTime = Regex.Match(timeString, @"^(?<h>\d{2}):(?<m>\d{2}):(?<s>\d{2})$|^(?<h>\d{2})(?<m>\d{2})(?<s>\d{2})$");
            if (!matchTime.Success)
                return DateTime.MinValue;

            int hour = int.Parse(matchTime.Groups["h"].Value);
            int minute = int.Parse(matchTime.Groups["m"].Value);
            int second = int.Parse(matchTime.Groups["s"].Value);

            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
        }

        protected virtual RegisterValue ParseLine(string currentLine)
        {
            return ParseLineInternal(currentLine);
        }

        protected virtual ObisId ParseObis(string obisText)
        {
            return new ObisId(obisText);
        }

        /// <summary>
        /// Used by the default ParseLine, so overrides can still reach the common line format.
        /// </summary>
        protected RegisterValue ParseLineInternal(string currentLine)
        {
            // remove end of block marker
            if (currentLine.EndsWith("!") && currentLine.Length > 1)
                currentLine = currentLine.Substring(0, currentLine.Length - 1);

            // For example, "1.8.0(123.4*kWh)" splits into "1.8.0" and "123.4*kWh", and a trailing
            // "(timestamp)" adds a third part. Empty brackets are dropped, so "0.0.0()" leaves one
            // part and the line is skipped.
            string[] splitted = currentLine.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            if (splitted.Length != 2 && splitted.Length != 3)
                return null;

            var result = new RegisterValue { Id = ParseObis(splitted[0]) };
            string rawValue = GetValue(splitted[1]);
            string unit = GetUnit(splitted[1]);

            // ParseValue sets Unit only for numbers. For text values the unit is derived
            // afterwards from the unit symbol, or UnitlessOrCount is used when there is none.
            ParseValue(result, rawValue, unit);

            if (result.Unit == Unit.None)
                result.Unit = !string.IsNullOrEmpty(unit) ? UnitConvert.GetUnit(unit) : Unit.UnitlessOrCount;

            if (splitted.Length >= 3 &&
                // OBIS 1.4.1 / 1.4.2 are not timestamps but the actual values and the unit is set by this timestamp
                // 2.4.1 / 2.4.2 are Tarif Schedules without any timestamps
                (splitted[0] != "1.4.1" && splitted[0] != "1.4.2" && splitted[0] != "2.4.1" && splitted[0] != "2.4.2"))
            {
                // An all-zero or empty timestamp gives MinValue. An unknown length throws, and the
                // exception escapes Convert.
                result.Timestamp = GetTimestamp(splitted[2]);
            }

            return result;
        }

        /// <summary>
        /// Numbers are parsed with '.' as the decimal separator and in exponent form.
        /// ScaleToStandardUnit returns both the rescaled value and the unit it belongs to. Text
        /// that does not parse is stored unchanged.
        /// </summary>
        protected virtual void ParseValue(RegisterValue register, string valueText, string unitSymbol)
        {
            decimal value;
            if (register.Id.C == 0 && register.Id.D == 9 && (register.Id.E == 1 || register.Id.E == 2))
            {
                // time and date stay text for GetTimestamp
                register.Value = valueText;
            }
            else if (decimal.TryParse(valueText, NumberStyles.Float, new NumberFormatInfo { NumberDecimalSeparator = "." }, out value))
            {
                var scaled = UnitConvert.ScaleToStandardUnit(value, unitSymbol);
                register.Value = scaled.Value;
                register.Unit = scaled.Unit;
            }
            else
            {
                register.Value = valueText;
            }
        }

        /// <summary>
        /// Chosen by length: 10 characters is yyMMddHHmm, 12 is yyMMddHHmmss, and 13 is a season
        /// digit followed by yyMMddHHmmss, which is returned as UTC.
        /// </summary>
        protected DateTime GetTimestamp(string timestamp)
        {
            if (string.IsNullOrEmpty(timestamp))
                return DateTime.MinValue;
            if (timestamp.Trim(new char[] { '0' }) == string.Empty)
                return DateTime.MinValue;

            switch (timestamp.Length)
            {
                case 10:
                    return TimestampConversion.ParseZST10(timestamp);
                case 12:
                    return TimestampConversion.ParseZST12(timestamp);
                case 13:
                    return TimestampConversion.ParseZSTs13(timestamp);
                default:
                    throw new Exception("Unknown timestamp format: \"" + timestamp + "\"");
            }
        }

        /// <summary>
        /// Splits at the first '*'. "5*kWh" gives "5", and text without '*' is returned whole.
        /// </summary>
        protected string GetValue(string valueWithUnit)
        {
            int index = valueWithUnit.IndexOf('*');
            if (index == -1)
                return valueWithUnit;
            return valueWithUnit.Substring(0, index);
        }

        /// <summary>
        /// "5*kWh" gives "kWh". Without '*' the result is empty, which leads to UnitlessOrCount.
        /// </summary>
        protected string GetUnit(string valueWithUnit)
        {
            int index = valueWithUnit.IndexOf('*');
            if (index == -1)
                return string.Empty;
            return valueWithUnit.Substring(index + 1);
        }

        /// <summary>
        /// Stops at the same end conditions as Convert and leaves the stream at position 0 for the
        /// next reader.
        /// </summary>
        protected int CountLines(MemoryStream stream)
        {
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            int count = 0;
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null || line == "!")
                {
                    stream.Position = 0;
                    return count;
                }

                count++;
            }
        }
    }
}
