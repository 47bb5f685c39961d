using System.Collections.Generic;

namespace SOLSALIA.Metering.Slip
{
    /// <summary>
    /// Decodes bytes received via serial port into SLIP frames.
    /// </summary>
    public class SlipFrameDecoder
    {
        // special SLIP bytes
        private const byte SlipEnd = 0xC0; // END - special byte
        /// <summary>
        /// END, ESC and their two escape codes make up the whole control set; every other byte is
        /// payload as it stands.
        /// </summary>
        private const byte SlipEscape = 0xDB;
        private const byte SlipEscapeEnd = 0xDC;
        private const byte SlipEscapeEscape = 0xDD;

        private byte[] inputBuffer;
        private int inputPos;
        private int inputCount;
        private ParserState state;
        /// <summary>
        /// Kept between calls, so a frame split across several SetData ranges is put together here.
        /// </summary>
        private List<byte> payload = new List<byte>(256);

        /// <summary>
        /// Start skips bytes until an END; Payload collects bytes; Escape waits for the byte after
        /// an ESC.
        /// </summary>
        private enum ParserState
        {
            Start,
            Payload,
            Escape
        };

        /// <summary>
        /// Sets the raw data and the data range to decode.
        /// </summary>
        public void SetData(byte[] data, int offset, int count)
        {
            inputBuffer = data;
            // Starts one before the first byte because Decode increments before it reads. Parser
            // state and partial payload are not reset here.
            inputPos = offset - 1;
            // This is an exclusive end index, not a count: offset 10 and count 5 give 15, so bytes
            // 10 to 14 are scanned.
            inputCount = offset + count;
        }

        /// <summary>
        /// Decodes the payload of the next SLIP frame.
        /// </summary>
        /// <returns>Returns the Payload of the next SLIP frame or null, if no frame is found in the received data.</returns>
        /// <remarks>
        /// When the end of the function's input data is reached without a complete frame, the decoding state is kept and this method returns null.
        /// The next bytes should be provided via another call to SetData with a new input data range.
        /// </remarks>
        public byte[] Decode()
        {
            // Until SetData has been called there is nothing to scan.
            if (inputBuffer == null)
                return null;

            const byte END = SlipEnd;
            const byte ESC = SlipEscape;
            const byte ESC_END = SlipEscapeEnd;
            const byte ESC_ESC = SlipEscapeEscape;

            // Steps past the byte handled by the previous call, so decoding resumes right after
            // the END that closed the last returned frame.
            inputPos++;
            for (; inputPos < inputCount; inputPos++)
            {
                byte c = inputBuffer[inputPos];
                switch (state)
                {
                    // Each frame needs its own opening END. Bytes after a closing END are dropped
                    // until the next END arrives.
                    case ParserState.Start:
                        if (c != END)
                            continue;

                        payload.Clear();
                        state = ParserState.Payload;
                        break;

                    case ParserState.Payload:
                        switch (c)
                        {
                            case END:
                                // Repeated ENDs never produce empty frames; the parser keeps
                                // waiting for the first payload byte.
                                if (payload.Count == 0)
                                    break; // an END right after an END starts the frame
                                state = ParserState.Start;
                                // ToArray copies the bytes, so the list can be cleared and reused
                                // for the next frame.
                                return payload.ToArray();

                            case ESC:
                                state = ParserState.Escape;
                                break;

                            default:
                                payload.Add(c);
                                break;
                        }

                        break;


                    // An ESC as the last byte of a range keeps this state, and the next range
                    // continues the escape.
                    case ParserState.Escape:
                        switch (c)
                        {
                            case ESC_END:
                                payload.Add(END);
                                state = ParserState.Payload;
                                break;

                            case ESC_ESC:
                                payload.Add(ESC);
                                state = ParserState.Payload;
                                break;

                            // Any other byte after ESC drops the partial frame, and parsing waits
                            // for the next END.
                            default:
                                state = ParserState.Start;
                                break;
                        }

                        break;
                }
            }

            // Reached once the range is used up. Later calls also return null until SetData
            // supplies new bytes.
            return null;
        }
    }
}
