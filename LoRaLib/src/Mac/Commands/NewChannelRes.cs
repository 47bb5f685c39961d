/*
 * A two-byte new channel answer: the command byte followed by a status byte that Status reads and
 * writes unchanged.
 */
namespace LoRaLib.Mac.Commands
{
    public class NewChannelRes : MacCommand
    {
        public NewChannelRes()
        {
            Buffer = new byte[2];
            Cid = MacCommandId.NewChannel;
        }

        public NewChannelRes(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte Status
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }
    }
}
