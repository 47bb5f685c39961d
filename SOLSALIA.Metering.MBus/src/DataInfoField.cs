using System.Collections.Generic;
using System.Linq;

namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Represents the Data Information Field (DIF). It encodes the data-type format 
    /// and length of the data to follow. It also encodes the storage-number and provides a possible connection to 
    /// other fields having the same storage-number. At last lower unit information is encoded in the DIF. Combining 
    /// this information with the scaling information in the DIB allows reconstruction of lower units which are not 
    /// meterologically relevant but required for the “cold linkage” or “hot connection” of two meters. 
    /// </summary>
    public class DataInfoField
    {
        /// <summary>
        /// Gets the Data Information Field (DIF).
        /// </summary>
        public byte[] Dif { get; private set; }

        private TypeLength typeLength;

        /// <summary>
        /// Gets or sets the type of the length.
        /// </summary>
        /// <value>The type of the length.</value>
        public TypeLength TypeLength
        {
            get { return typeLength; }
            set { typeLength = value; }
        }

        private FunctionField functionField;

        /// <summary>
        /// Gets or sets the function field.
        /// </summary>
        /// <value>The function field.</value>
        public FunctionField FunctionField
        {
            get { return functionField; }
            set { functionField = value; }
        }
        private uint storageNumber;
        
        /// <summary>
        /// Gets or sets the storage number.
        /// </summary>
        /// <value>The storage number.</value>
        public uint StorageNumber
        {
            get { return storageNumber; }
            set { storageNumber = value; }
        }

        private uint tariff;

        /// <summary>
        /// Gets or sets the tariff.
        /// </summary>
        /// <value>The tariff.</value>
        public uint Tariff
        {
            get { return tariff; }
            set { tariff = value; }
        }

        private uint deviceUnit;

        /// <summary>
        /// Gets or sets the device unit.
        /// </summary>
        /// <value>The device unit.</value>
        public uint DeviceUnit
        {
            get { return deviceUnit; }
            set { deviceUnit = value; }
        }

        /// <summary>
        /// Parses the specified DIF starting at the given index and returns the number of bytes consumed.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="start">The start.</param>
        /// <returns>The number of bytes cosumed.</returns>
        public int Parse(IList<byte> input, int start)
        {
            // The low nibble is the data type and length code.
            typeLength = (TypeLength)(input[start] & 0x0F);
            // Bits 4 and 5 are kept in place and not shifted, so the values are 0x00, 0x10, 0x20
            // or 0x30.
            functionField = (FunctionField)(input[start] & 0x30);
            // Bit 6 of the DIF is the lowest storage number bit.
            storageNumber = (uint)(input[start] & 0x40) >> 6;
            deviceUnit = 0;
            tariff = 0;
            int result = 1;
            // Bit 7 means a DIFE follows. The input must hold the whole DIFE chain.
            if (((input[start] & 0x80) != 0))
            {
                int shift = 1, shiftLength = 1, shiftTariff = 0;
                do
                {
                    // Each DIFE adds 4 storage bits above bit 0, 2 tariff bits and 1 device unit
                    // bit. Example: DIF C4 and DIFE 13 give storage 1 | 3 << 1 = 7, tariff 1 and
                    // unit 0, and 2 bytes are consumed.
                    storageNumber |= (uint)(input[start + shift] & 0x0F) << shiftLength;
                    shiftLength += 4;
                    tariff |= (uint)((input[start + shift] & 0x30) >> 4) << shiftTariff;
                    shiftTariff += 2;
                    deviceUnit |= (uint)(input[start + shift] & 0x40) >> 6 << (shift - 1);
                } while ((input[start + shift++] & 0x80) != 0);
                result += shift - 1;
            }
            // Dif keeps the raw DIF and DIFE bytes that were consumed.
            Dif = input.Skip(start).Take(result).ToArray();
            return result;
        }
    }
}
