/*
 * A one-byte packet direction, with uplink as 0 and downlink as 1.
 */
namespace LoRaLib.Mac
{
    public enum PacketDirection : byte
    {
        Uplink = 0,
        Downlink = 1
    }
}
