namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// One SML type-length field, collected byte by byte.
    /// </summary>
    public class SmlTag
    {
        private int byteCount;

        /// <summary>
        /// The length includes the tag bytes themselves, which is why ContentLength subtracts
        /// byteCount.
        /// </summary>
        private int length;

        private byte firstByte;

        private bool complete;

        /// <summary>
        /// Gets whether the field is complete (a byte without the additional length bit was added).
        /// </summary>
        public bool IsComplete => complete;

        /// <summary>
        /// Gets whether the field is the end of a message (a single 00).
        /// </summary>
        public bool IsEndOfMessage => complete && byteCount == 1 && firstByte == 0x00;

        /// <summary>
        /// Gets whether the field starts a sequence (list).
        /// </summary>
        public bool IsSequence => (firstByte & FieldTypeMasks.TypeMask) == (byte)FieldType.ListOf;

        /// <summary>
        /// Gets the count of data bytes that follow the field.
        /// </summary>
        public int ContentLength => length > byteCount ? length - byteCount : 0;

        /// <summary>
        /// Starts a new field.
        /// </summary>
        public void Reset()
        {
            byteCount = 0;
            length = 0;
            firstByte = 0;
            complete = false;
        }

        /// <summary>
        /// Adds the next byte of the field.
        /// </summary>
        public void Add(byte value)
        {
            if (byteCount == 0)
            {
                // The type is taken from the first byte only.
                firstByte = value;
            }

            byteCount++;
            // Each byte adds its low four bits. For 83 02 the length is (3 << 4) | 2 = 50, so
            // ContentLength is 48.
            length = (length << 4) | (value & FieldTypeMasks.LengthMask);
            // The field is complete on the first byte whose additional-length bit is clear.
            complete = (value & FieldTypeMasks.AdditionalLengthByte) == 0;
        }
    }
}
