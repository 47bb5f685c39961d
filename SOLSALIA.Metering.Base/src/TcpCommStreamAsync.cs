/*
 * Carries meter traffic over a TcpClient's NetworkStream. Baud rate, data bits and parity start at
 * 9600, 8 and none and are only stored, never applied. A closed connection is reported as an
 * exception, and discarding input drains what the socket has already received.
 */
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Meter stream over a TCP connection (e.g. an Ethernet to RS-485 modem); the line parameters are only kept
  /// </summary>
  public class TcpCommStreamAsync : MeterCommStreamAsync
  {
    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private int baudRate = 9600;
    private int dataBits = 8;
    private Parity parity = Parity.None;

    public TcpCommStreamAsync(TcpClient client)
    {
      this.client = client;
      stream = client.GetStream();
    }

    public override int BaudRate => baudRate;

    public override int DataBits => dataBits;

    public override Parity Parity => parity;

    public override void SetParams(int baudrate, int databits, Parity parity)
    {
      baudRate = baudrate;
      dataBits = databits;
      this.parity = parity;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
    {
      // A null buffer or zero count peeks one byte at the socket, which waits for data without
      // removing it from the stream.
      var read = buffer == null || count == 0
        ? await client.Client.ReceiveAsync(new byte[1], SocketFlags.Peek, token)
        : await stream.ReadAsync(buffer, offset, count, token);
      // Zero bytes means the peer closed the connection, so the method throws EndOfStreamException
      // instead of returning 0.
      if (read == 0)
      {
        throw new EndOfStreamException();
      }

      return read;
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
    {
      return stream.WriteAsync(buffer, offset, count, token);
    }

    public override void Flush()
    {
      stream.Flush();
    }

    public override void DiscardInBuffer()
    {
      var buffer = new byte[256];
      // Reads and drops 256-byte chunks while the socket reports bytes available; data arriving
      // after the loop ends stays unread.
      while (client.Available > 0)
      {
        stream.Read(buffer, 0, buffer.Length);
      }
    }

    public override void DiscardOutBuffer()
    {
    }
  }
}
