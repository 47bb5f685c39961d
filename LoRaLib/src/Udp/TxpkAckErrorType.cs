/*
 * Error kinds for a transmit acknowledgement, numbered implicitly from zero starting with NONE.
 */
namespace LoRaLib.Udp
{
    public enum TxpkAckErrorType
    {
        NONE,
        TOO_LATE,
        TOO_EARLY,
        COLLISION_PACKET,
        COLLISION_BEACON,
        TX_FREQ,
        TX_POWER,
        GPS_UNLOCKED
    }
}
