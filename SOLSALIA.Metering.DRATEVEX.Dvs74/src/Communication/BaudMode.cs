/*
 * Byte-coded baud rate modes in an A, a C and a B series, each naming a rate from 300 to 19200.
 */
namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public enum BaudMode : byte
    {
        /// <summary>
        /// A300 alone is zero, so an unset BaudMode reads as A300.
        /// </summary>
        A300 = 0x00,

        C300 = 0x30,
        C600 = 0x31,
        C1200 = 0x32,
        C2400 = 0x33,
        C4800 = 0x34,
        C9600 = 0x35,
        C19200 = 0x36,

        B600 = 0x41,
        B1200 = 0x42,
        B2400 = 0x43,
        B4800 = 0x44,
        B9600 = 0x45,
        B19200 = 0x46,
    }
}
