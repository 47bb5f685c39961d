/*
 * Converts between ObisId and the 17-character hex text "AA-BB:CC.DD.EE.FF" that DVS74 uses for
 * register ids, in both directions.
 */
using System;
using System.Globalization;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74
{
    public static class Dvs74ObisIdExtensions
    {
        public static string ToDvs74ObisId(this ObisId id)
        {
            // Each group is two uppercase hex digits. For example, groups 1, 0, 1, 8, 0, 255 give
            // "01-00:01.08.00.FF".
            return string.Format("{0:X2}-{1:X2}:{2:X2}.{3:X2}.{4:X2}.{5:X2}", id.A, id.B, id.C, id.D, id.E, id.F);
        }

        public static string ToDvs74ObisId(this UInt64 id)
        {
            // The number is first converted to an ObisId with its explicit conversion.
            return ((ObisId)id).ToDvs74ObisId();
        }

        public static ObisId ParseDvs74Id(this string value)
        {
            // Null, blank text or any length other than 17 gives ObisId.Invalid. Invalid hex is
            // caught below and gives Invalid too. The separators are not checked.
            if (string.IsNullOrWhiteSpace(value) || value.Length != 17)
                return ObisId.Invalid;

            try
            {
                return new ObisId(byte.Parse(value.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(3, 2), NumberStyles.HexNumber),
                            byte.Parse(value.Substring(6, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(9, 2), NumberStyles.HexNumber),
                            byte.Parse(value.Substring(12, 2), NumberStyles.HexNumber), byte.Parse(value.Substring(15, 2), NumberStyles.HexNumber));
            }
            catch { return ObisId.Invalid; }
        }

    }
}
