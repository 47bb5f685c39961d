/*
 * Wraps another stream so that every byte read or written through it is logged at Trace level as
 * one unbroken hex string, while all other stream and serial-line members pass straight to the
 * wrapped object. The same inner object is held twice: as a plain Stream for the synchronous
 * members, and through a cast as IMeterCommStreamAsync for async reads and writes, buffer discards
 * and line settings.
 */
using NLog;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.Base;
using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    public class LoggingStream : Stream, IMeterCommStreamAsync
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly IMeterCommStreamAsync asyncStream = null;
        private readonly Stream stream = null;

        public LoggingStream(Stream stream)
        {
            // The as-cast leaves asyncStream null when the wrapped stream does not implement
            // IMeterCommStreamAsync, so the async methods, SetParams, the discard methods and the
            // line-setting properties are only usable when it does.
            asyncStream = stream as IMeterCommStreamAsync;
            this.stream = stream;
        }

        public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            int readCount = await asyncStream.ReadAsync(buffer, offset, count, token);
            // Only the bytes actually received are logged, and zero means nothing arrived, so no
            // empty line is written. For bytes 0x01 and 0xAB, ToString gives "01-AB" and the
            // Replace turns it into "01AB", logged as "RECV: 01AB".
            if (readCount > 0)
            {
                logger.Trace("RECV: " + BitConverter.ToString(buffer, offset, readCount).Replace("-", ""));
            }
            return readCount;
        }

        public async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            if (count > 0)
            {
                // Logged before the write is awaited, so a send that then fails or is cancelled
                // still shows in the trace.
                logger.Trace("SEND: " + BitConverter.ToString(buffer, offset, count).Replace("-", ""));
            }
            await asyncStream.WriteAsync(buffer, offset, count, token);
        }

        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        public override void SetLength(Int64 value)
        {
            stream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Same logging as ReadAsync, but on the synchronous path of the wrapped stream.
            int c = stream.Read(buffer, offset, count);
            if (c > 0)
            {
                logger.Trace("RECV: " + BitConverter.ToString(buffer, offset, c).Replace("-", ""));
            }
            return c;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (count > 0)
            {
                logger.Trace("SEND: " + BitConverter.ToString(buffer, offset, count).Replace("-", ""));
            }
            stream.Write(buffer, offset, count);
        }

        public override Boolean CanRead
        {
            get
            {
                return stream.CanRead;
            }
        }

        public override Boolean CanSeek
        {
            get
            {
                return stream.CanSeek;
            }
        }

        public override Boolean CanWrite
        {
            get
            {
                return stream.CanWrite;
            }
        }

        public override Int64 Length
        {
            get
            {
                return stream.Length;
            }
        }

        public override Int64 Position
        {
            get
            {
                return stream.Position;
            }
            set
            {
                stream.Position = value;
            }
        }

        /// <summary>
        /// Changes the line settings of the underlying connection; the logging is unaffected.
        /// </summary>
        public void SetParams(Int32 baudrate, Int32 databits, Parity parity)
        {
            asyncStream.SetParams(baudrate, databits, parity);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public void DiscardInBuffer()
        {
            asyncStream.DiscardInBuffer();
        }

        public void DiscardOutBuffer()
        {
            asyncStream.DiscardOutBuffer();
        }

        public Int32 BaudRate
        {
            get
            {
                return asyncStream.BaudRate;
            }
        }

        public int DataBits
        {
            get
            {
                return asyncStream.DataBits;
            }
        }

        public Parity Parity
        {
            get
            {
                return asyncStream.Parity;
            }
        }
    }
}
