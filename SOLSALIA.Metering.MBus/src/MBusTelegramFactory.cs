using System;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Telegram serializer helps while talking to an MBus device by sending commands
    /// </summary>
    public static class MBusTelegramFactory
    {
        /// <summary>
        /// The checksum 0x3F is the low byte of 0x40 + 0xFF. The same array goes to every caller,
        /// so it must not be modified.
        /// </summary>
        private static readonly byte[] slaveDeselection = new byte[] { 0x10, 0x40, 0xFF, 0x3F, 0x16 };

        /// <summary>
        /// Creates the slave selection Telegram if the provided byte sequence is the correct telegram.
        /// </summary>
        /// <param name="secondaryAdress">The secondary adress.</param>
        /// <param name="masked">if set to <c>true</c> [masked].</param>
        /// <returns></returns>
        public static byte[] SlaveSelectionTelegram(UInt32 secondaryAdress, bool masked = false)
        {
            // Length 0x0B covers the 11 bytes at indices 4 through 14; index 15 holds the
            // checksum.
            byte[] template = new byte[] { 0x68, 0x0B, 0x0B, 0x68, 0x73, 0xFD, 0x52, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x16 };
            string text;
            // Masked uses hex digits so wildcard nibbles such as F survive; otherwise decimal
            // digits become BCD. 12345678 gives 0x78, 0x56, 0x34, 0x12 at indices 7 to 10.
            if (masked)
                text = String.Format("{0:X8}", secondaryAdress);
            else
                text = String.Format("{0:D8}", secondaryAdress);
            for (int i = 0; i < 4; i++)
            {
                template[10 - i] = Byte.Parse(text.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber);
            }
            // Must run after the address bytes are written, since they are inside the summed
            // range.
            template[15] = MBusTelegram.CalcCheckSum(template, 4, template.Length - 3);
            return template;
        }

        /// <summary>
        /// Creates a Request for Class 2 Data (RSP_UD) if the provided byte sequence is the correct telegram.
        /// </summary>
        /// <param name="primaryAddress">The primary address.</param>
        /// <param name="fcb">Strategy for next response telegram when reading (2 values that will be toggled for new telegram) </param>
        /// <returns>A Telegram ready to be sent</returns>
        public static byte[] RequestClass2Data(byte primaryAddress = 0xFD, bool? fcb = null)
        {
            byte[] template = new byte[] { 0x10, 0x7B, primaryAddress, 0x00, 0x16 };
            // A null fcb leaves 0x7B, the same as true; 0x5B differs only in bit 0x20.
            if (fcb.HasValue)
                if (fcb == true)
                    template[1] = 0x7B;
                else
                    template[1] = 0x5B;

            template[template.Length - 2] = MBusTelegram.CalcCheckSum(template, 1, template.Length - 3);
            return template;
        }

        /// <summary>
        /// Returns the Deselection telegram.
        /// </summary>
        /// <returns></returns>
        public static byte[] SlaveDeselectionTelegram()
        {
            return slaveDeselection;
        }

        /// <summary>
        /// Create a telegram to change the primary address.
        /// </summary>
        /// <param name="currentAddress">The old address.</param>
        /// <param name="newAddress">The new address.</param>
        /// <returns>The Telegram with the contents to change the primary address.</returns>
        public static byte[] ChangePrimaryAddressTelegram(byte currentAddress, byte newAddress)
        {
            byte[] template = new byte[] { 0x68, 0x06, 0x06, 0x68, 0x53, currentAddress, 0x51, 0x01, 0x7A, newAddress, 0x00, 0x16 };
            // Length 6 covers indices 4 through 9; the checksum is computed after both addresses
            // are placed.
            template[template.Length - 2] = MBusTelegram.CalcCheckSum(template, 4, template.Length - 3);
            return template;
        }
    }
}
