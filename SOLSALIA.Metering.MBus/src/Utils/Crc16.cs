/*
 * Computes a bitwise, MSB-first CRC-16 with initial value 0, default polynomial 0x3D65 and an
 * inverted result, so empty input yields 0xFFFF.
 */
using System.Collections.Generic;

namespace SOLSALIA.Metering.MBus.Utils
{
    public static class Crc16
    {
        public static ushort Calc(IEnumerable<byte> data, ushort polynom = 0x3D65)
        {
            ushort crc = 0;

            // calc crc
            foreach (byte d in data)
            {
                // Each byte enters the high half, then eight shifts apply the polynomial whenever
                // bit 15 is set.
                crc ^= (ushort)(d << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) > 0)
                    {
                        crc = (ushort)((crc << 1) ^ polynom);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }
            return (ushort)~crc;
        }
    }
}
