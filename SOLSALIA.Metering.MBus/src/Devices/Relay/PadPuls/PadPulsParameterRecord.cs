/*
 * Turns a PadPuls response frame of exactly 53 bytes into a PadPulsParameters object by reading
 * each field at a fixed offset. The frame is rejected before any field is read if its length
 * differs.
 */
using SOLSALIA.Common.Utils;
using System.IO;

namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     Parameters-Liste for an PadPuls MBus relay.
    /// </summary>
    public static class PadPulsParameterRecord
    {
        /// <summary>
        ///     Parses a PadPuls parameter record
        /// </summary>
        /// <param name="frame">the bytes of the frame</param>
        /// <returns>the parsed data</returns>
        public static PadPulsParameters Parse(byte[] frame)
        {
            // This check guards every fixed index below, the highest being 50. A null frame fails
            // here with a NullReferenceException rather than an InvalidDataException.
            if (frame.Length != 53)
            {
                throw new InvalidDataException("PadPuls: expected RSP_UD record with 53 bytes");
            }

            // Byte 47 packs four settings: the low nibble is the port, 0x10 is tariff A, 0x20 is
            // tariff B and 0x40 is long sampling. For example, 0x52 gives port 2, tariff A set,
            // tariff B clear and long sampling on. PrimaryAddress is never assigned here, so it
            // stays 0.
            return new PadPulsParameters
            {
                Address = (int)BcdConversion.BcdToUInt(frame, 7, 4, false),
                Version = frame[13],
                Medium = (MBusMedium)frame[14],
                Vif = (PadPulsVif)frame[20],
                Port = frame[47] & 0x0F,
                LongSampling = (frame[47] & 0x40) != 0,
                TariffA = (frame[47] & 0x10) != 0,
                TariffB = (frame[47] & 0x20) != 0,
                CurrentCounter = BcdConversion.BcdToLong(frame, 21, 4, false),
                NumeratorOfPulseIncrement = (byte)BcdConversion.BcdToInt(frame[48]),
                DenominatorOfPulseIncrement = frame[49],
                PortStatus = (PadPulsPortStatus)frame[50],
                Status = (PadPulsStatus)frame[16]
            };
        }
    }
}
