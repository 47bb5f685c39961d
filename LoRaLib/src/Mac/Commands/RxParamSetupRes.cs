/*
 * A two-byte RX parameter setup answer, built by default as command byte 5 followed by status 0.
 */
namespace LoRaLib.Mac.Commands
{
    public class RxParamSetupRes : MacCommand
    {
        public RxParamSetupRes()
            : base(new byte[]{5, 0})
        {
        }

        public RxParamSetupRes(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
