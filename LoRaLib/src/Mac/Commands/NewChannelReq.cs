/*
 * A six-byte new channel request: the channel index is in byte 1, a 24-bit little-endian frequency
 * is in bytes 2 to 4, and byte 5 is a raw byte.
 */
namespace LoRaLib.Mac.Commands
{
    public class NewChannelReq : MacCommand
    {
        public NewChannelReq()
        {
            Buffer = new byte[6];
            Cid = MacCommandId.NewChannel;
        }

        public NewChannelReq(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte ChannelIndex
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }

        public decimal Frequency
        {
            get
            {
                int b13 = Buffer[2];
                b13 |= Buffer[3] << 8;
                b13 |= Buffer[4] << 16;

                // Raw steps of 100 are scaled down by a million, so a raw value of 8681000 returns
                // 868.1.
                return b13 * 100m / 1000 / 1000;
            }
            set
            {
                // Inverse of the getter: 868.1 becomes 8681000, written as 0x28, 0x76 and 0x84.
                // Fractions below one step are truncated, and bits above 24 are dropped.
                var tmp = (int) (value * 1000 * 1000 / 100);

                Buffer[2] = (byte) (tmp & 0xFF);
                Buffer[3] = (byte) ((tmp >> 8) & 0xFF);
                Buffer[4] = (byte) ((tmp >> 16) & 0xFF);
            }
        }

        public byte Drange
        {
            get { return Buffer[5]; }
            set { Buffer[5] = value; }
        }
    }
}
