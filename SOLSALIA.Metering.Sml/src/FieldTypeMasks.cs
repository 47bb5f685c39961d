namespace SOLSALIA.Metering.Sml
{
    /// <summary>
    /// Masks for the field tags of the SML.
    /// </summary>
    public static class FieldTypeMasks
    {
        /// <summary>
        /// Together with LengthMask this splits a tag byte, so 0x72 gives type bits 0x70 and length
        /// 2.
        /// </summary>
        public static readonly byte TypeMask = 0x70;

        public static readonly byte LengthMask = 0x0F;

        public static readonly byte AdditionalLengthByte = 0x80;

        /// <summary>
        /// Defines a void element. The meaning depends on the context.
        /// </summary>
        public static readonly byte VoidElement = 0x01;
    }
}
