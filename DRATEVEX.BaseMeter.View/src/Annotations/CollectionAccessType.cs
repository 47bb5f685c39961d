/*
 * Bit flags describing how a collection is accessed; values combine bitwise.
 */
using System;

namespace DRATEVEX.BaseMeter.View.Annotations
{
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// 6 is 2 plus 4, so it includes ModifyExistingContent.
        /// </summary>
        UpdatedContent = 6,
    }
}
