/*
 * Reads a four-byte unsigned integer with its bytes in the opposite order to the host's, so
 * big-endian fields parse on little-endian machines.
 */
namespace SOLSALIA.Metering.LMN.BaseMeter.SymMessages
{
    using System;
    using System.Linq;
    using System.Text;
    internal class BitConverterReverse
    {
        public static uint ToUInt32(byte[] input, int startIndex)
        {
            uint result = BitConverter.ToUInt32(input, startIndex);
            byte[] reversedBytes = BitConverter.GetBytes(result).Reverse().ToArray();
            return BitConverter.ToUInt32(reversedBytes, 0);
        }
    }
}
