/*
 * Reads fixed-size fields from a MemoryStream, with ReadUInt built on ReadBytes.
 */
using System.IO;

namespace SOLSALIA.Metering.MBus.Utils
{
    public static class MemoryStreamExtensions
    {
        public static byte[] ReadBytes(this MemoryStream stream, int count)
        {
            // The array always has count elements, and the return of Read is ignored, so bytes
            // past the stream's end stay zero.
            var output = new byte[count];
            stream.Read(output, 0, output.Length);
            return output;
        }

        public static uint ReadUInt(this MemoryStream stream)
        {
            byte[] dataBuffer = stream.ReadBytes(4);
            // Little-endian: the bytes 01 02 03 04 give 0x04030201.
            return (uint)dataBuffer[3] << 24
                   | (uint)dataBuffer[2] << 16
                   | (uint)dataBuffer[1] << 8
                   | dataBuffer[0];
        }

        public static bool HaseMoreData(this MemoryStream stream)
        {
            return stream.Position != stream.Length;
        }
    }
}
