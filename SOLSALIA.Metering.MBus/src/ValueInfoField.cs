using System.Collections.Generic;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// If the right nibble of the byte is F(hex) then the next byte is an extended FB VIF.
    /// If this byte is also F(hex) the next byte also defines an extension.
    /// Extension are allowed up to and including the third byte.
    ///
    /// </summary>
    public class ValueInfoField
    {
        /// <summary>
        /// A value info field, consists of at least one byte, maximum 5.
        /// </summary>
        private byte[] vif;

        public ValueInfoField()
        {
        }

        /// <summary>
        /// Gets or sets the value info field.
        /// </summary>
        public byte[] Vif
        {
            get { return vif; }
            set { vif = value; }
        }

        /// <summary>
        /// Returns the value info field as unsigned integer.
        /// </summary>
        /// <returns></returns>
        public uint GetAsUInt()
        {
            uint retVal = 0;
            // Packs at most the first four bytes, first byte most significant, so {0x84, 0x13}
            // gives 0x8413; any fifth byte is dropped.
            for (int i = 0; i < 4 && i < vif.Length; i++)
            {
                retVal <<= 8;
                retVal |= vif[i];
            }
            return retVal;
        }

        /// <summary>
        /// Parses the bytes from the MBus and converts them into the model.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="start">The start.</param>
        /// <returns></returns>
        public int Parse(IList<byte> input, int start)
        {
            int length = 1;
            // Bit 7 is the extension bit. Each byte with it set is followed by one more, and the
            // first byte without it ends the field.
            if ((input[start] & 0x80) != 0)
            {
                int i = 0;
                while ((input[start + i] & 0x80) != 0)
                {
                    i++;
                }
                // The extra one counts the closing byte, so 0x84 0x13 gives length 2.
                length += i;
            }
            vif = new byte[length];
            for (int i = 0; i < vif.Length; i++)
            {
                vif[i] = input[start + i];
            }
            // Callers add this to start to reach the next field.
            return length;
        }
    }
}
