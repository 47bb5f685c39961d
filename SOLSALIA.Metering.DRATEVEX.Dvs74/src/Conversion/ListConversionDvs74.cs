/*
 * Adapts list conversion to readouts whose ids are written as hex pairs, "AA-BB:CC.DD.EE.FF", the
 * form ToDvs74ObisId produces. The status word is read as a binary number, and every other
 * register uses the base parsing.
 */
using System;
using System.Globalization;
using SOLSALIA.Metering.Base.Data;
using SOLSALIA.Metering.Obis;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public class ListConversionDvs74 : ListConversionBase
    {
        protected override ObisId ParseObis(string obisText)
        {
            // Reads two hex digits at offsets 0, 3, 6, 9, 12 and 15. The separators between them
            // are not checked. Shorter text or non-hex digits throw.
            return new ObisId(byte.Parse(obisText.Substring(0, 2), NumberStyles.HexNumber), byte.Parse(obisText.Substring(3, 2), NumberStyles.HexNumber),
                            byte.Parse(obisText.Substring(6, 2), NumberStyles.HexNumber), byte.Parse(obisText.Substring(9, 2), NumberStyles.HexNumber),
                            byte.Parse(obisText.Substring(12, 2), NumberStyles.HexNumber), byte.Parse(obisText.Substring(15, 2), NumberStyles.HexNumber));
        }

        protected override void ParseValue(RegisterValue register, string valueText, string unitSymbol)
        {
            // The status word arrives as base-2 digits, so "101" becomes 5. Any text that fails to
            // convert is stored as 0, typed as UInt32 like a parsed value.
            if (register.Id == Dvs74RegisterIds.StatusWord)
            {
                try
                {
                    register.Value = System.Convert.ToUInt32(valueText, 2);
                }
                catch
                {
                    register.Value = (UInt32)0;
                }
            }
            else
            {
                base.ParseValue(register, valueText, unitSymbol);
            }
        }
    }
}
