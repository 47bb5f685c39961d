/*
 * Declares turning a memory stream into register values and reading a timestamp from such a list.
 */
using System;
using System.Collections.Generic;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Conversion
{
    public interface IListConversion
    {
        SOLSALIA.Metering.Base.Data.RegisterValue[] Convert(System.IO.MemoryStream stream);

        DateTime GetTimestamp(IList<SOLSALIA.Metering.Base.Data.RegisterValue> list);
    }
}
