/*
 * Power levels whose numeric value is the dBm figure in the name.
 */
namespace LoRaLib.Mac
{
    public enum TransmitPower
    {
        Dbm20 = 20,
        Dbm14 = 14,
        Dbm11 = 11,
        Dbm8 = 8,
        Dbm5 = 5,
        Dbm2 = 2
    }
}
