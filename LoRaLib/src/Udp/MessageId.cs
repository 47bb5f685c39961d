/*
 * One-byte message identifiers, 0 to 5, for the Udp packet exchange.
 */
namespace LoRaLib.Udp
{
    public enum MessageId : byte
    {
        PushData = 0x00,
        PushAck = 0x01,
        PullData = 0x02,
        PullResp = 0x03,
        PullAck = 0x04,
        TxAck = 0x05
    }
}
