/*
 * Converts the baud-mode character a device sends in its identification into a BaudMode value and
 * into a rate in bits per second. For digit modes, ToBaudMode can also lower the mode to a
 * requested rate. ToBaudrate(byte) chains both conversions, and ToBaudrate(BaudMode) maps each B
 * and C mode, plus A300, to the same rate scale.
 */
using System;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public static class BaudModeHelper
    {
        public static BaudMode ToBaudMode(byte data, int desiredBaudrate = 0)
        {
            // Only the bytes '0' to '6' and 'A' to 'F' are accepted. Any other byte, such as '7',
            // 'a' or a control byte, falls back to A300.
            if (data < '0' || data > 'F' 
                || data > '6' && data < 'A')
            {
                return BaudMode.A300;
            }

            BaudMode retVal = (BaudMode) data;
            // Letter modes are returned unchanged, and desiredBaudrate is ignored for them.
            if ((byte)retVal >= 'A')
                return retVal;

            // A digit mode is kept when its rate does not exceed the request. With the default
            // request of 0 this never holds, so control goes to the switch, whose default keeps
            // the mode. A digit not listed in ToBaudrate makes this call throw.
            if (ToBaudrate(retVal) <= desiredBaudrate)
                return retVal;
            // When the device offers more than was asked, the requested rate is chosen as a C
            // mode. For example, a digit mode worth 9600 with a request of 2400 becomes C2400.
            switch(desiredBaudrate)
            {
                case 300:
                    return BaudMode.C300;
                case 600:
                    return BaudMode.C600;
                case 1200:
                    return BaudMode.C1200;
                case 2400:
                    return BaudMode.C2400;
                case 4800:
                    return BaudMode.C4800;
                case 9600:
                    return BaudMode.C9600;
                case 19200:
                    return BaudMode.C19200;
                // Requested rates outside this list, including 0, keep the device's own mode.
                default:
                    return retVal;
            }
        }

        public static int ToBaudrate(byte data)
        {
            return ToBaudrate(ToBaudMode(data));
        }

        /// <summary>
        /// A300 and C300 both give 300, and each B/C pair with the same number gives the same rate.
        /// Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        public static int ToBaudrate(BaudMode baudMode)
        {
            switch (baudMode)
            {
                case BaudMode.A300:
                case BaudMode.C300:
                    return 300;
                case BaudMode.C600:
                case BaudMode.B600:
                    return 600;
                case BaudMode.C1200:
                case BaudMode.B1200:
                    return 1200;
                case BaudMode.C2400:
                case BaudMode.B2400:
                    return 2400;
                case BaudMode.C4800:
                case BaudMode.B4800:
                    return 4800;
                case BaudMode.C9600:
                case BaudMode.B9600:
                    return 9600;
                case BaudMode.C19200:
                case BaudMode.B19200:
                    return 19200;
                default:
                    throw new ArgumentOutOfRangeException("baudMode");
            }
        }
    }
}
