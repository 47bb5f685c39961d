/*
 * An RX timing setup answer is only its command byte, so the default buffer has a length of one.
 */
namespace LoRaLib.Mac.Commands
{
    public class RxTimingSetupRes :MacCommand
    {
        public RxTimingSetupRes()
        {
            Buffer = new byte[1];
            Cid = MacCommandId.RxTimingSetup;
        }
        public RxTimingSetupRes(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
