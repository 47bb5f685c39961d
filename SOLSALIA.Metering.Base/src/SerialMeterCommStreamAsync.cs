/*
 * Carries meter traffic over a SerialPort. Line parameters are read from and written straight to
 * the port, reads poll the port until bytes arrive, and writes are synchronous port writes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Meter stream over a serial port
  /// </summary>
  public class SerialMeterCommStreamAsync : MeterCommStreamAsync
  {
    private readonly SerialPort port;

    public SerialMeterCommStreamAsync(SerialPort port)
    {
      this.port = port;
    }

    public override int BaudRate => port.BaudRate;

    public override int DataBits => port.DataBits;

    public override Parity Parity => port.Parity;

    public override void SetParams(int baudrate, int databits, Parity parity)
    {
      port.BaudRate = baudrate;
      port.DataBits = databits;
      port.Parity = parity;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
    {
      // Polls every 5 ms until a byte is buffered. A cancelled token makes Task.Delay throw, which
      // ends the read.
      while (port.BytesToRead == 0)
      {
        await Task.Delay(5, token);
      }

      // A null buffer or zero count turns the call into a wait for data that returns how many
      // bytes are ready without taking them.
      if (buffer == null || count == 0)
      {
        return port.BytesToRead;
      }

      // Takes at most what is buffered: with 10 bytes ready and a count of 4, it returns 4.
      return port.Read(buffer, offset, Math.Min(count, port.BytesToRead));
    }

    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token)
    {
      token.ThrowIfCancellationRequested();
      port.Write(buffer, offset, count);
      return Task.CompletedTask;
    }

    public override void Flush()
    {
      port.BaseStream.Flush();
    }

    public override void DiscardInBuffer()
    {
      port.DiscardInBuffer();
    }

    public override void DiscardOutBuffer()
    {
      port.DiscardOutBuffer();
    }
  }
}
