namespace SOLSALIA.Common.XModem
{
    /// <summary>
    /// CRC-16/XMODEM (polynomial 0x1021, init 0, no reflection, no final xor) of the XModem-1K/CRC blocks.
    /// </summary>
    public static class Crc16
    {
        public static ushort CheckCcitt(byte[] data, int offset, int count)
        {
            ushort crc = 0;
            for (var i = offset; i < offset + count; ++i)
            {
                // Each byte enters at the high end, most significant bit first; "123456789" gives
                // 0x31C3.
                crc ^= (ushort)(data[i] << 8);
                for (var bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
