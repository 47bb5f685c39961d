/*
 * Names each of the sixteen values a four-bit delay field can hold, and every name matches its
 * number.
 */
namespace LoRaLib.Mac
{
    public enum RxTimingSetup
    {
        Delay0 = 0,
        Delay1 = 1,
        Delay2 = 2,
        Delay3 = 3,
        Delay4 = 4,
        Delay5 = 5,
        Delay6 = 6,
        Delay7 = 7,
        Delay8 = 8,
        Delay9 = 9,
        Delay10 = 10,
        Delay11 = 11,
        Delay12 = 12,
        Delay13 = 13,
        Delay14 = 14,
        Delay15 = 15
    }
}
