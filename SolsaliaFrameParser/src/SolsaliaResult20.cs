/*
 * Decodes a version-0 meter reading frame into register values. All offsets index DataRaw, which
 * is the frame without its first header byte. In DataRaw, byte 0 is the qualifier, byte 1 packs
 * medium, flags and a version, and bytes 2 to 5 hold the meter ID. An optional four-byte timestamp
 * follows, and the rest is the value block. Every property recomputes from DataRaw on each read,
 * so nothing is cached. GetRegisterValues chooses a value layout by medium and, for electricity,
 * by qualifier. It stamps each value either with Time or with a per-record historic time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Core;
using LoRaLib;
using System.Diagnostics;

namespace SolsaliaFrameParser
{
    public class SolsaliaResult20 : SolsaliaResultVersion0
    {
        /// <summary>
        /// Read-only view of DataRaw bytes 0 and 1; the enclosing class builds a fresh one on every
        /// access.
        /// </summary>
        private class MeterReadingMessageHeader20
        {
            private byte[] DataRaw { get; set; }

            public MeterReadingMessageHeader20(byte[] data)
            {
                this.DataRaw = data;
            }

            public byte Qualifier => DataRaw[0];
            /// <summary>
            /// The low nibble of byte 1 is the medium, bit 4 flags a long meter ID, bit 5 flags a
            /// timestamp and bits 7-6 hold a version. For example, 0x25 gives medium 5, a timestamp
            /// present and version 0.
            /// </summary>
            public Medium Medium => (Medium)(DataRaw[1] & 0b0000_1111);
            public bool HasLongMeterId => (DataRaw[1] & 0b0001_0000) == 0b0001_0000;
            public bool HasTimestamp => (DataRaw[1] & 0b0010_0000) == 0b0010_0000;
            public int Version => (DataRaw[1] & (byte)Mask.b7_6) >> 6;
        }

        public override Medium Medium => header.Medium;
        public byte Qualifier => header.Qualifier;

        /// <summary>
        /// Formatted with at least eight digits, so ID 1234 becomes "00001234".
        /// </summary>
        public override string MeterId => MeterIdInt.ToString("00000000");

        public SolsaliaResult20()
        {

        }

        public SolsaliaResult20(Logger log, byte[] data) : base(log, data)
        {

        }
        private MeterReadingMessageHeader20 header => new MeterReadingMessageHeader20(DataRaw.Take(2).ToArray());

        /// <summary>
        /// Always DataRaw bytes 2 to 5; the long-ID flag does not change this width.
        /// </summary>
        private uint MeterIdInt => DataRaw.Skip(2).Take(4).ToArray().ConvertToUint(4);

        /// <summary>
        /// Values start at DataRaw byte 10 when a timestamp occupies bytes 6 to 9, and at byte 6
        /// otherwise.
        /// </summary>
        private byte[] ValuesRaw => HasTimestamp ? DataRaw.Skip(10).ToArray() : DataRaw.Skip(6).ToArray();
        public bool HasTimestamp => header.HasTimestamp;
        public uint Timestamp => HasTimestamp ? DataRaw.Skip(6).ToArray().ConvertToUint(4) : 0;
        /// <summary>
        /// The same qualifier byte is cast to each medium's enum; GetRegisterValues uses only the
        /// cast that matches Medium.
        /// </summary>
        public QualifierElectricity QualifierElectricity => (QualifierElectricity) this.Qualifier;
        public QualifierGas QualifierGas => (QualifierGas)this.Qualifier;
        public QualifierHeat QualifierHeat => (QualifierHeat)this.Qualifier;
        public QualifierWater QualifierWater => (QualifierWater)this.Qualifier;
        public QualifierHotWater QualifierHotWater => (QualifierHotWater)this.Qualifier;
        public QualifierHeatCostAllocator QualifierHeatCostAllocator => (QualifierHeatCostAllocator)this.Qualifier;

        protected DateTime TimeOriginal => ((long)this.Timestamp).FromUnixSecondTimestamp();
        /// <summary>
        /// Uses the current UTC time whenever the converted frame time is earlier than 1 January
        /// 2018. Historic records are measured from TimeOriginal, not from this substituted value.
        /// </summary>
        public override DateTime Time => this.TimeOriginal < new DateTime(2018,1,1) ? DateTime.UtcNow : this.TimeOriginal;

        /// <summary>
        /// Width in bytes of the current value: 8 only for an electricity frame with the combined
        /// _1_8_0__2_8_0 qualifier, and 4 for every other frame.
        /// </summary>
        protected int RawValueSizeByQualifier
        {
            get
            {
                if (Medium == Medium.Electricity && QualifierElectricity == QualifierElectricity._1_8_0__2_8_0)
                {
                    return 8;
                }
                else
                {
                    return 4;
                }
            }
        }

        public bool HasHistoricValues => ValuesRaw.Length > RawValueSizeByQualifier;
        /// <summary>
        /// After the current value, each historic record is a 4-byte time plus one value. With
        /// 4-byte values and a 24-byte value block, (24-4)/8 gives 2 records and (24-4)%8 leaves 4
        /// spare bytes.
        /// </summary>
        public int NumberOfHistoricValues => (ValuesRaw.Length - RawValueSizeByQualifier) / (RawValueSizeByQualifier + 4);
        public int NumberOfSpareBytes => (ValuesRaw.Length - RawValueSizeByQualifier) % (RawValueSizeByQualifier + 4);

        public override List<RegisterValue> GetRegisterValues()
        {
            List<RegisterValue> retValue=new List<RegisterValue>();
            // Encrypted or compressed payloads are not decoded, so the list comes back empty.
            if (this.IsEncrypted || this.Compressed)
            {
                return retValue;
            }
            // Any exception is written to Trace and swallowed, including the
            // ArgumentOutOfRangeException for an unknown medium or qualifier. Callers then get
            // whichever registers were added before the failure.
            try
            {
                uint value;
                switch (Medium)
                {
                    case Medium.None:
                        break;
                    case Medium.Electricity:
                        switch (QualifierElectricity)
                        {
                            case QualifierElectricity.None:
                                break;
                            case QualifierElectricity._1_8_0:
                            case QualifierElectricity._2_8_0:
                                // The current reading comes from the first four value bytes and is
                                // tagged with register 255.
                                value = ValuesRaw.Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    Medium,
                                    (byte)QualifierElectricity,
                                    255,
                                    value,
                                    this.Time));
                                int retValOfs = 0;
                                // On a _1_8_0 frame, spare bytes are read as an extra _2_8_0 value
                                // right after the first one, which shifts the historic records by
                                // 4. A 24-byte block gives 2 records and 4 spare bytes, so the
                                // extra value sits at bytes 4 to 7 and the records start at 8 and
                                // 16.
                                if (NumberOfSpareBytes > 0 && QualifierElectricity == QualifierElectricity._1_8_0)
                                {
                                    retValOfs += 4;
                                    uint value2 = ValuesRaw.Skip(retValOfs).Take(4).ToArray().ConvertToUint(4);
                                    retValue.Add(new RegisterValue(
                                        Medium,
                                        (byte)QualifierElectricity._2_8_0,
                                        255,
                                        value2,
                                        this.Time));
                                }
                                for (int i = 0; i < NumberOfHistoricValues; i++)
                                {
                                    // Record i starts after the current value and any extra value,
                                    // at a stride of 8 bytes, because value width is 4 for both
                                    // qualifiers in this case.
                                    int ofs = retValOfs + 4 + i * (4 + RawValueSizeByQualifier);
                                    uint timeOffset = ValuesRaw.Skip(ofs).ToArray().ConvertToUint(4);
                                    DateTime dateTimeOffset = ((long)timeOffset).FromUnixSecondTimestamp();
                                    if (dateTimeOffset < new DateTime(2018, 1, 1))
                                    { // workaround for PDU where invalid time is set.
                                        // Keeps the record's distance from the frame's own time
                                        // but anchors it to now. A record 900 seconds older than
                                        // TimeOriginal is stamped 900 seconds before the current
                                        // UTC time.
                                        dateTimeOffset = DateTime.UtcNow - (this.TimeOriginal - dateTimeOffset);
                                    }
                                    value = ValuesRaw.Skip(ofs + 4).Take(4).ToArray().ConvertToUint(4);
                                    // Historic registers count down from 254, so the first record
                                    // is 254 and the second is 253.
                                    retValue.Add(new RegisterValue(
                                        Medium,
                                        (byte)QualifierElectricity, 
                                        254 - i,
                                        value,
                                        dateTimeOffset));
                                }
                                break;
                            // Both two-register layouts carry two consecutive 4-byte values in
                            // registers 0 and 1, stamped with the frame time. The 8-byte width of
                            // the combined qualifier affects only the historic-count properties.
                            case QualifierElectricity._1_8_1__1_8_2:
                            case QualifierElectricity._1_8_0__2_8_0:
                                value = ValuesRaw.Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    Medium,
                                    (byte)QualifierElectricity,
                                    0,
                                    value,
                                    this.Time));
                                value=ValuesRaw.Skip(4).Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    Medium,
                                    (byte)QualifierElectricity,
                                    1,
                                    value,
                                    this.Time));
                                break;
                           // Three consecutive 4-byte values become registers 0, 1 and 2.
                           case QualifierElectricity._1_8_1__1_8_2__2_8_0:
                                value = ValuesRaw.Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    Medium,
                                    (byte)QualifierElectricity,
                                    0,
                                    value,
                                    this.Time));
                                value=ValuesRaw.Skip(4).Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    Medium,
                                    (byte)QualifierElectricity,
                                    1,
                                    value,
                                    this.Time));
                                value=ValuesRaw.Skip(8).Take(4).ToArray().ConvertToUint(4);
                                retValue.Add(new RegisterValue(
                                    this.Medium,
                                    (byte)QualifierElectricity,
                                    2,
                                    value,
                                    Time
                                ));
                                break;
                            case QualifierElectricity._LoadProfile:
                                // Reads four 4-byte values at offsets 0, 4, 8 and 12 into
                                // registers 1 to 4, all stamped with the frame time.
                                for (int i = 0, registerId = 1;i<16; i += 4, registerId++)
                                {
                                    value = ValuesRaw.Skip(i).Take(4).ToArray().ConvertToUint(4);
                                    retValue.Add(new RegisterValue(
                                        Medium,
                                        (byte) QualifierElectricity,
                                        registerId,
                                        value,
                                        this.Time));

                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        break;
                    // Each non-electricity medium carries one 4-byte value, stored as register 0
                    // with that medium's qualifier cast.
                    case Medium.Gas:
                        value = ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
                        retValue.Add(new RegisterValue(
                            Medium,
                            (byte)QualifierGas,
                            0,
                            value,
                            this.Time));
                        break;
                    case Medium.Heat:
                        value=ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
                        retValue.Add(new RegisterValue(
                            Medium,
                            (byte)QualifierHeat,
                            0,
                            value,
                            this.Time));
                        break;
                    case Medium.Hotwater:
                        value=ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
                        retValue.Add(new RegisterValue(
                            Medium,
                            (byte)QualifierHotWater,
                            0,
                            value,
                            this.Time));
                        break;
                    case Medium.Water:
                        value = ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
                        retValue.Add(new RegisterValue(
                            Medium,
                            (byte)QualifierWater,
                            0,
                            value,
                            this.Time));
                        break;
                    case Medium.HeatCostAllocator:
                        value=ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
                        retValue.Add(new RegisterValue(
                            Medium,
                            (byte)QualifierHeatCostAllocator,
                            0,
                            value,
                            this.Time));
                        break;
                    default:
                        // A medium value outside the cases above ends up here and is caught below.
                        throw new ArgumentOutOfRangeException();
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return retValue;
        }
    }
}
