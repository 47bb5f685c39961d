/*
 * A two-byte RX timing setup request; Settings exposes byte 1 as a raw byte, with no packing or
 * range check.
 */
namespace LoRaLib.Mac.Commands
{
    public class RxTimingSetupReq : MacCommand
    {
        public RxTimingSetupReq()
        {
            Buffer = new byte[2];
            Cid = MacCommandId.RxTimingSetup;
        }

        public RxTimingSetupReq(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte Settings
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }
    }
}
