/*
 * Plain holder for join response fields as byte arrays or single bytes; nothing here parses them,
 * checks their lengths or encodes them.
 */
namespace LoRaLib.Mac
{
    public class MacJoinResponse
    {
        public MacJoinResponse()
        {
            
        }

        public byte[] AppNonce { get; set; }

        public byte[] NetId { get; set; }

        public byte[] DevAddr { get; set; }

        public byte DlSettings { get; set; }

        public byte RxDelay { get; set; }

        public byte[] CfList { get; set; }
    }
}
