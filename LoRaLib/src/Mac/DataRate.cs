/*
 * Data rate indices 0 to 7; nibbles above 7 decode to unnamed values.
 */
namespace LoRaLib.Mac
{
    public enum DataRate
    {
        Dr0 = 0,
        Dr1 = 1,
        Dr2 = 2,
        Dr3 = 3,
        Dr4 = 4,
        Dr5 = 5,
        Dr6 = 6,
        Dr7 = 7
    }
}
