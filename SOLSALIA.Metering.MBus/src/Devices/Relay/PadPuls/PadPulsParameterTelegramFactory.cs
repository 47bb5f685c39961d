using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     Factory for PadPuls MBus-Relay parameter telegrams
    /// </summary>
    public static class PadPulsParameterTelegramFactory
    {
        /// <summary>
        ///     Returns the raw data of the mbus telegram to update the relay settings (e.g. counter and address)
        /// </summary>
        /// <param name="counterValue">initial counter value</param>
        /// <param name="vif">value information field (VIF)</param>
        /// <param name="numeratorOfPulseIncrement">the numerator of pulse increment</param>
        /// <param name="denominatorOfPulseIncrement">the denominator of pulse increment</param>
        /// <param name="longSampling">sets the port samplingmode of all channels (true == long sampling mode)</param>
        /// <param name="address">the unique 4 byte long serial number (starting from zero)</param>
        /// <param name="primaryAddress">the primary address</param>
        /// <param name="port">the sensor port (1 to 4)</param>
        /// <param name="medium">the medium</param>
        /// <returns>the raw data for the telegram</returns>
        public static byte[] UpdateCounterAndAddress(
            long counterValue,
            PadPulsVif vif,
            byte numeratorOfPulseIncrement,
            byte denominatorOfPulseIncrement,
            bool longSampling,
            ulong address,
            byte primaryAddress,
            byte port,
            MBusMedium medium)
        {
            // Compress set parameters into a telegram to the port adapter
            byte[] counterBytes = BcdConversion.ToBcd((ulong)counterValue, 8);
            // Only the first four BCD bytes are sent. They are copied in reverse order, so
            // serialBytes[3] lands at index 15 and serialBytes[0] lands at index 18.
            byte[] serialBytes = BcdConversion.ToBcd(address, 8);
            // This is a 35-byte long frame. Every field index assigned below refers to this
            // layout, so inserting or removing a byte shifts all of them, including the size and
            // checksum positions.
            byte[] rawData =
            {
                0x68, 11, 11, 0x68,
                0x53, 0xFD, // Control, address
                0x51, 0x01,

                0x7F, 0, // Port
                0x01, 0x7A, 0, // Primary address
                0x07, 0x79, 0, 0, 0, 0, // Address
                255, 255, 255, 0, // Medium
                0x0C, 0, 0, 0, 0, 0, // VIF and counter
                0x0F, 0, 0, 0, // Sampling mode and pulse increment

                0, 0x16 // Checksum, stop
            };

            // Port
            rawData[9] = port;

            // Primary address
            rawData[12] = primaryAddress;

            // Address
            rawData[15] = serialBytes[3];
            rawData[16] = serialBytes[2];
            rawData[17] = serialBytes[1];
            rawData[18] = serialBytes[0];

            // Medium
            rawData[22] = (byte)medium;

            // VIF and counter
            rawData[24] = (byte)vif;
            // The counter bytes are reversed the same way as the address, and bytes beyond index 3
            // are dropped. A negative counterValue becomes a large ulong in the cast above.
            rawData[25] = counterBytes[3];
            rawData[26] = counterBytes[2];
            rawData[27] = counterBytes[1];
            rawData[28] = counterBytes[0];

            // Sampling mode
            rawData[30] = (byte)(longSampling ? 64 : 0);

            // Pulse Incremenet
            rawData[31] = BcdConversion.ToBcdByte(numeratorOfPulseIncrement);
            // The numerator is encoded as BCD and the denominator as plain binary, which mirrors
            // how PadPulsParameterRecord.Parse decodes them. 64 (0x40) above is the same bit that
            // Parse reads as LongSampling.
            rawData[32] = denominatorOfPulseIncrement;

            // Size
            rawData[1] = (byte)(rawData.Length - 6);
            rawData[2] = rawData[1];

            // Checksum
            rawData[rawData.Length - 2] = MBusTelegram.CalcCheckSum(rawData, 4, rawData.Length - 3);

            return rawData;
        }
    }
}
