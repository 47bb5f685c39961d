/*
 * Builds a SLIP frame in two passes: it first counts the output size, adding one extra byte for
 * each END or ESC in the payload, then allocates that array, writes END at both ends and fills the
 * middle, replacing each END or ESC with ESC followed by its escape code.
 */
namespace SOLSALIA.Metering.Slip
{
    /// <summary>
    /// Encodes payload into SLIP frames.
    /// </summary>
    public static class SlipFrameEncoder
    {
        // special SLIP bytes
        private const byte SlipEnd = 0xC0; // END - special byte
        private const byte SlipEscape = 0xDB;
        private const byte SlipEscapeEnd = 0xDC;
        private const byte SlipEscapeEscape = 0xDD;

        /// <summary>
        /// Encodes the payload into a SLIP frame.
        /// </summary>
        public static byte[] CreateSlipFrame(byte[] payload)
        {
            const byte END = SlipEnd;
            const byte ESC = SlipEscape;
            const byte ESC_END = SlipEscapeEnd;
            const byte ESC_ESC = SlipEscapeEscape;

            // For payload {0x01, 0xC0} the count is 2 + 1 + 2 = 5, giving C0 01 DB DC C0; an empty
            // payload yields just C0 C0.
            int length = 2; // at least start and end marker.
            int i;

            // calculate length with bytes escapes included.
            for (i = 0; i < payload.Length; i++)
            {
                length++;
                if (payload[i] == END || payload[i] == ESC)
                    length++;
            }

            byte[] result = new byte[length];
            result[0] = END;
            result[length-1] = END;
            
            // Writing starts after the leading END; both passes add the same number of bytes per
            // input byte, so out_pos ends at length-1 and never overwrites the trailing END.
            int out_pos = 1;
            for (i = 0; i < payload.Length; i++)
            {
                byte c = payload[i];
                switch (c)
                {
                    case END:
                        result[out_pos++] = ESC;
                        result[out_pos++] = ESC_END;
                        break;

                    case ESC:
                        result[out_pos++] = ESC;
                        result[out_pos++] = ESC_ESC;
                        break;

                    default:
                        result[out_pos++] = c;
                        break;
                }
            }
            return result;
        }
    }
}
