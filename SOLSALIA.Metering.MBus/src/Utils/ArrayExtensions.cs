/*
 * Returns true only for a non-empty array whose every byte is printable ASCII, 32 to 126; null or
 * empty gives false.
 */
using System.Linq;

namespace SOLSALIA.Metering.MBus.Utils
{
    public static class ArrayExtensions
    {
        public static bool IsAscii(this byte[] bytesToCheck)
        {
            if (bytesToCheck == null || bytesToCheck.Length == 0)
            {
                return false;
            }

            return bytesToCheck.All(b => b >= 32 && b <= 126);
        }
    }
}
