/*
 * Plain holder for join request fields; it does no parsing or validation.
 */
namespace LoRaLib.Mac
{
    public class MacJoinRequest
    {
        public MacJoinRequest()
        {
        }

        public byte[] AppEui { get; set; }

        public byte[] DevEui { get; set; }

        public ushort DevNonce { get; set; }
    }
}
