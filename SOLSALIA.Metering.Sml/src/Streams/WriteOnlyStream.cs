/*
 * Base of streams that pass written bytes on to another stream, as CrcOutputStream and
 * SmlFileOutputStream do: each derived class supplies Write and sends its bytes to the protected
 * target.
 */
using System;
using System.IO;

namespace SOLSALIA.Metering.Sml.Streams
{
    /// <summary>
    /// Base of the write-through streams: writes go to <see cref="Write(byte[], int, int)"/>, nothing else is supported.
    /// </summary>
    public abstract class WriteOnlyStream : Stream
    {
        protected readonly Stream target;

        protected WriteOnlyStream(Stream target)
        {
            this.target = target;
        }

        public override bool CanRead => false;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        /// <summary>
        /// Length, Position, Read, Seek and SetLength all throw NotSupportedException, which
        /// matches CanRead and CanSeek being false.
        /// </summary>
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Flush only passes the call on to target; Dispose is not overridden, so disposing a
        /// derived stream leaves target open.
        /// </summary>
        public override void Flush()
        {
            target.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
