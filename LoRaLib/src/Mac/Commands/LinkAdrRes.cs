/*
 * Wraps a two-byte link ADR answer whose byte 1 is a status byte. AnsStatus reads that byte as
 * LinkAdrAnsStatus flags, so 7 reads as all three acks, and serializes it by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LoRaLib.Mac.Commands
{
    public class LinkAdrRes : MacCommand
    {
        public LinkAdrRes()
        {
            Buffer = new byte[2];
            Cid = MacCommandId.LinkAdr;
        }

        public LinkAdrRes(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte Status
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public LinkAdrAnsStatus AnsStatus => (LinkAdrAnsStatus) Status;
    }
}
