/*
 * A five-byte RX parameter setup request: byte 1 packs an RX1 data rate offset above the RX2 data
 * rate, and bytes 2 to 4 hold a 24-bit little-endian frequency.
 */
namespace LoRaLib.Mac.Commands
{
    public class RxParamSetupReq : MacCommand
    {
        public RxParamSetupReq()
        {
            Buffer = new byte[5];
            Cid = MacCommandId.RxParamSetup;
        }
        public RxParamSetupReq(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte DlSettings
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }

        public DataRate GetRx2DataRate()
        {
            // The RX2 data rate is the low nibble, so DlSettings 0x35 gives Dr5.
            return (DataRate)(DlSettings & 0x0F);
        }

        public void SetRx2DataRate(DataRate dr)
        {
            byte tmp = ((byte) dr);
            // Clears the low nibble so that the offset bits survive.
            DlSettings &= (0xF0);
            DlSettings |= tmp;
        }

        public Rx1DrOffset GetRx1DrOffset()
        {
            // Takes every bit above the low nibble, so 0x35 gives 3, which is Offset4.
            return (Rx1DrOffset) (DlSettings >> 4);
        }

        public void SetRx1DrOffset(Rx1DrOffset offset)
        {
            byte tmp = (byte)((int)offset << 4);
            DlSettings &= (0x8F);
            DlSettings |= tmp;
        }

        public decimal Frequency
        {
            get
            {
                int b13 = Buffer[2];
                b13 = b13 | (Buffer[3] << 8);
                b13 = b13 | (Buffer[4] << 16);

                // A raw value of 8681000 returns 868100; the setter multiplies by ten to convert
                // back.
                return (b13 * 100m) / 1000m;
            }
            set
            {
                int tmp = (int)(value * 1000 / 100);

                Buffer[2] = (byte)(tmp & 0x00FF);
                Buffer[3] = (byte)((tmp >> 8) & 0x00FF);
                Buffer[4] = (byte)((tmp >> 16) & 0x00FF);
            }
        }
    }
}
