/*
 * Names run one above their values: Offset1 is 0, and Offset5 is 4.
 */
namespace LoRaLib.Mac
{
    public enum Rx1DrOffset
    {
        Offset1 = 0,
        Offset2 = 1,
        Offset3 = 2,
        Offset4 = 3,
        Offset5 = 4
    }
}
