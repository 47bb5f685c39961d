/*
 * Reads the first len bytes of an array as a little-endian int, and throws when the array is
 * shorter than len.
 */
using System;
using LoRaLib;
using Serilog;
using Serilog.Core;

namespace SolsaliaFrameParser
{
    static class ByteExtension
    {
        public static int ConvertToInt(this byte[] input, int len = 4)
        {
            if (input.Length < len) throw new ArgumentOutOfRangeException();
            int retVal = 0;
            for (int j = 0; j < len; j++)
            {
                // Byte j fills bits 8j and up, so {0x01, 0x02} with len 2 gives 0x0201 = 513.
                retVal |= input[j] << (j * 8);
            }

            return retVal;
        }
   }

}
