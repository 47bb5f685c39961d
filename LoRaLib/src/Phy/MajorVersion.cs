/*
 * Values 0 to 7; only 0 has a release name, and the rest are Rfu.
 */
namespace LoRaLib.Phy
{
    public enum MajorVersion : byte
    {
        LoRaWanR1 = 0,
        Rfu1 = 1,
        Rfu2 = 2,
        Rfu3 = 3,
        Rfu4 = 4,
        Rfu5 = 5,
        Rfu6 = 6,
        Rfu7 = 7
    }
}
