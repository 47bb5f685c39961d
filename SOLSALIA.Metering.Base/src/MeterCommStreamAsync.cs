/*
 * Adapts meter links to System.IO.Stream. Subclasses supply the asynchronous read and write, the
 * serial line parameters and the buffer discards. The synchronous Read and Write here block on
 * those asynchronous calls without a cancellation token. The stream cannot seek, so Length,
 * Position, Seek and SetLength throw NotSupportedException.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Base of the meter streams: a Stream whose synchronous calls run through the asynchronous ones
  /// </summary>
  public abstract class MeterCommStreamAsync : Stream, IMeterCommStreamAsync
  {
    public override bool CanRead => true;

    public override bool CanSeek => false;

    public override bool CanWrite => true;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    public abstract int BaudRate { get; }

    public abstract int DataBits { get; }

    public abstract Parity Parity { get; }

    public abstract void SetParams(int baudrate, int databits, Parity parity);

    public abstract void DiscardInBuffer();

    public abstract void DiscardOutBuffer();

    public abstract override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token);

    public abstract override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token);

    public override int Read(byte[] buffer, int offset, int count)
    {
      // Blocks the calling thread until ReadAsync completes. GetResult rethrows the original
      // exception rather than an AggregateException, and since no token is passed, the read can
      // wait as long as the subclass does.
      return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      WriteAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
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
