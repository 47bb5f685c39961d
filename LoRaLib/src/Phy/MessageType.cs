/*
 * Message types numbered 0 to 7, with data messages alternating between uplink and downlink
 * variants.
 */
namespace LoRaLib.Phy
{
    public enum MessageType : byte
    {
        JoinRequest = 0,
        JoinAccept = 1,
        UnconfirmedDataUp = 2,
        UnconfirmedDataDown = 3,
        ConfirmedDataUp = 4,
        ConfirmedDataDown = 5,
        Rfu = 6,
        Proprietary = 7
    }
}
