/*
 * Converts a load profile readout into a time series with one channel per recorded register. A
 * header line starting with "P." sets the start time, status word and period, and on the first
 * occurrence the channel ids and units. Each following line holds one bracketed value per channel.
 * Its values share the current time, and then the time moves forward by one period. The header
 * state in currTime, d, status and entryInfos is shared by all data lines up to the next header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Base.Data;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public static class ProfileConversion
    {
        public static TimeSeries<TimeSeriesValue> Convert(MemoryStream stream)
        {
            TimeSeries<TimeSeriesValue> tsValues = new TimeSeries<TimeSeriesValue>();
            // Reading always starts at the beginning of the stream, whatever its position was.
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            // Stays null until the first header, so data lines before any header are ignored.
            ProfileEntryInfo[] entryInfos = null;

            var currTime = DateTime.MinValue;
            var d = new TimeSpan();
            uint status = 0;
            while (true)
            {
                string line = reader.ReadLine();
                if (line == null)
                    break;
                
                if (line.StartsWith("P."))
                {
                    string[] arr = line.Split(LineSplitter, StringSplitOptions.RemoveEmptyEntries);

                    // Field 1 is a 13-character timestamp with a season digit, field 2 a hex
                    // status word and field 3 the period in minutes. Every header resets all
                    // three, so a later header restarts the timing.
                    currTime = TimestampConversion.ParseZSTs13(arr[1]);
                    d = TimeSpan.FromMinutes(int.Parse(arr[3]));
                    tsValues.MeasurementPeriod = (int)d.TotalSeconds;
                    status = UInt32.Parse(arr[2], NumberStyles.HexNumber);
                    // The channel layout comes from the first header only. Later headers are not
                    // checked against it.
                    if (tsValues.Channels != null && tsValues.Channels.Count != 0) 
                        continue;
                    tsValues.Start = currTime;
                    // Fields 0 to 4 come first, followed by id and unit pairs. For example, 9
                    // fields give (9 - 5) / 2 = 2 channels. An odd leftover field is dropped by
                    // the integer division.
                    int entryCount = (arr.Length - 5) / 2;
                    tsValues.Channels = new List<TimeSeriesChannel<TimeSeriesValue>>(entryCount);
                    entryInfos = new ProfileEntryInfo[entryCount];
                    for (int i = 0; i < entryCount; i++)
                    {
                        // The unit text yields the base unit and prefix plus the prefix actually
                        // used. Both are kept so each value can be rescaled from the source prefix
                        // to the base prefix.
                        var unitInfo = UnitConvert.GetUnitInfo(arr[6 + (i * 2)]);

                        entryInfos[i] = new ProfileEntryInfo
                            {
                                Id = new ObisId(arr[5 + (i * 2)]),
                                Unit = unitInfo.Info.Unit,
                                SiPrefixBase = unitInfo.Info.Prefix,
                                SiPrefixSource = unitInfo.Prefix
                            };
                        tsValues.Channels.Add(new TimeSeriesChannel<TimeSeriesValue> { Obis = entryInfos[i].Id, Unit = entryInfos[i].Unit });
                    }
                }
                else if (entryInfos != null)
                {
                    string[] values = line.Split(LineSplitter, StringSplitOptions.RemoveEmptyEntries);
                    // Lines with no fields, such as an empty line or "()", are skipped without
                    // advancing the time.
                    if (values.Length == 0)
                        continue;
                    // Extra values beyond the channel count are ignored. A value that does not
                    // parse adds nothing to its channel, but the time still moves forward below.
                    for (int i = 0; i < entryInfos.Length && i < values.Length; i++)
                    {
                        decimal value;
                        if (decimal.TryParse(values[i], NumberStyles.Float, ValueNumberFormatInfo, out value))
                        {
                            // Every value gets the status of the most recent header, both as the
                            // raw word and in normalized form.
                            tsValues.Channels[i].Values.Add(new TimeSeriesValue
                            {
                                DeviceTime = currTime,
                                Timestamp  = currTime,
                                Value = UnitConvert.Scale(value, entryInfos[i].SiPrefixSource, entryInfos[i].SiPrefixBase),
                                DeviceStatus = status,
                                Status = GetNormalizedStatus((VdewStatusWord)status)
                            });
                        }
                    }
                    
                    // With a 15-minute period, rows after a header land at its time, then +15 min,
                    // then +30 min.
                    currTime += d;
                }
            }
            // End is one period past the last row, or the header time if no rows followed. It is
            // MinValue when no header was seen.
            tsValues.End = currTime;
            return tsValues;
        }

        private static readonly char[] LineSplitter = new[] { '(', ')' };
        private static readonly NumberFormatInfo ValueNumberFormatInfo = new NumberFormatInfo { NumberDecimalSeparator = "." };

        /// <summary>
        /// Each VDEW flag adds its own normalized flags, so several can combine. Only when none of
        /// the four flags is set does the value count as Valid.
        /// </summary>
        private static TimeSeriesValueStatus GetNormalizedStatus(VdewStatusWord state)
        {
            TimeSeriesValueStatus status = TimeSeriesValueStatus.NoError;
            if (state.HasFlag(VdewStatusWord.VoltageFailure))
                status |= TimeSeriesValueStatus.BackupReplacementValue | TimeSeriesValueStatus.ReplacementValue;
            if (state.HasFlag(VdewStatusWord.VoltageRecovery))
                status |= TimeSeriesValueStatus.NotValidFrom | TimeSeriesValueStatus.NotValidTo | TimeSeriesValueStatus.NotAvailable;
            if (state.HasFlag(VdewStatusWord.FatalError))
                status |= TimeSeriesValueStatus.NotValid;
            if (state.HasFlag(VdewStatusWord.MeasurementValueDisturbed))
                status |= TimeSeriesValueStatus.PendingVerification;
            if (status == TimeSeriesValueStatus.NoError)
                status |= TimeSeriesValueStatus.Valid;

            return status;
        }

        /// <summary>
        /// Holds the id, the base unit and both prefixes of one channel, in the same index order as
        /// tsValues.Channels.
        /// </summary>
        private class ProfileEntryInfo
        {
            public ObisId Id { get; set; }
            public Unit Unit { get; set; }
            public SiPrefix SiPrefixBase { get; set; }
            public SiPrefix SiPrefixSource { get; set; }
        }
    }
}
