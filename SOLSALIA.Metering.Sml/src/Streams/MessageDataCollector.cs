/*
 * Assembles SML messages byte by byte from a stream that may deliver data in pieces, copying every
 * byte it consumes into an internal buffer. Read walks tag by tag: sequence tags are only
 * recorded, other tags have their content copied, and an end-of-message tag completes the message.
 * When the source returns fewer bytes than a content needs, the shortfall and current tag stay in
 * the public fields so the next Read resumes there. After Read returns true, GetMessageData hands
 * out the collected bytes and clears the buffer.
 */
using System.IO;
using SOLSALIA.Metering.Sml.Exceptions;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Collects the complete data of a SmlMessage on short reads.
    /// </summary>
    public class MessageDataCollector
    {
        /// <summary>
        /// Scratch buffer for content reads; it starts at 128 bytes and is replaced by a larger one
        /// when a content needs more, so it never shrinks.
        /// </summary>
        private byte[] buffer = new byte[128];

        private readonly Stream sourceStream;

        private readonly MemoryStream messageData;

        public int remaingDataToRead;

        public SmlTag currentTag = new SmlTag();

        public MessageDataCollector(Stream sourceStream)
        {
            this.sourceStream = sourceStream;
            messageData = new MemoryStream();
        }

        public MemoryStream GetMessageData()
        {
            if (messageData.Position == 0)
            {
                return null;
            }

            var data = new MemoryStream(messageData.ToArray(), 0, (int)messageData.Position);
            messageData.SetLength(0);
            return data;
        }

        public bool Read()
        {
            while (true)
            {
                if (remaingDataToRead > 0)
                {
                    // Resumes a content read cut short by the previous call; the remainder never
                    // exceeds buffer.Length because it came from a content that fit the buffer.
                    int readSize = sourceStream.Read(buffer, 0, remaingDataToRead);
                    remaingDataToRead -= readSize;
                    messageData.Write(buffer, 0, readSize);
                    if (remaingDataToRead == 0)
                    {
                        currentTag.Reset();
                    }
                    else
                    {
                        return false;
                    }
                }

                int dataByte = sourceStream.ReadByte();
                if (dataByte == -1)
                {
                    return false;
                }

                currentTag.Add((byte)dataByte);
                messageData.WriteByte((byte)dataByte);
                if (currentTag.IsComplete)
                {
                    if (currentTag.IsEndOfMessage)
                    {
                        // If the end tag is the only byte collected, rewinding drops it so
                        // GetMessageData returns null instead of a one-byte message.
                        if (messageData.Position == 1)
                        {
                            messageData.Position = 0;
                        }

                        currentTag.Reset();
                        return true;
                    }

                    if (currentTag.IsSequence)
                    {
                        currentTag.Reset();
                        continue;
                    }

                    int contentLength = currentTag.ContentLength;
                    if (contentLength > buffer.Length)
                    {
                        if (contentLength > 1048575)
                        {
                            throw new SmlException(string.Format("Unsupported content length: {0}", currentTag.ContentLength));
                        }

                        buffer = new byte[contentLength];
                    }

                    // A short read stores the shortfall and leaves the loop, so Read returns false
                    // until a later call finishes this content.
                    int realBytesRead = sourceStream.Read(buffer, 0, contentLength);
                    remaingDataToRead = contentLength - realBytesRead;
                    messageData.Write(buffer, 0, realBytesRead);
                    if (remaingDataToRead == 0)
                    {
                        currentTag.Reset();
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return false;
        }
    }
}
