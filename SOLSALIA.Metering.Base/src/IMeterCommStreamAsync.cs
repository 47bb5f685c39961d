using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Interface representing a unified communication interface to meters
  /// </summary>
  public interface IMeterCommStreamAsync
  {
    /// <summary>
    /// Reads asynchronously from the communication interface
    /// </summary>
    /// <param name="buffer">(out) buffer to store received data (pass => null to wait only for a byte to arrive)</param>
    /// <param name="offset">Buffer offset</param>
    /// <param name="count">Expected number of bytes (will return as soon as the minimum of received bytes is reached, also by timeout). Pass 0 to return as soon any byte arrives or timeout</param>
    /// <param name="token">CancellationToken</param>
    /// <returns>Task holdung the number of bytes read</returns>
    Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token);

    /// <summary>
    /// Write data asynchronously to the communication interface
    /// </summary>
    /// <param name="buffer">buffer with data to be written</param>
    /// <param name="offset">Buffer offset</param>
    /// <param name="count">Amount of bytes to write to the stream</param>
    /// <param name="token">CancellationToken</param>
    /// <returns>Task representing the write operation</returns>
    Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token);

    /// <summary>
    /// Applies a new communication interface parameter-set (baud rate, etc)
    /// </summary>
    /// <param name="baudrate">Baud rate (bits per second)</param>
    /// <param name="databits">Data bits</param>
    /// <param name="parity">Parity</param>
    void SetParams(int baudrate, int databits, Parity parity);

    /// <summary>
    /// Gets the baud rate (bits per second).
    /// </summary>
    /// <returns>The baud rate.</returns>
    int BaudRate { get; }

    /// <summary>
    /// Gets the number of data bits per byte.
    /// </summary>
    /// <returns>The databits.</returns>
    int DataBits { get; }

    /// <summary>
    /// Gets the Parity-checking protocol.
    /// </summary>
    /// <returns>The parity.</returns>
    Parity Parity { get; }

    /// <summary>
    /// Flushes the data buffer
    /// </summary>
    void Flush();

    /// <summary>
    /// Discard Input buffer
    /// </summary>
    void DiscardInBuffer();

    /// <summary>
    /// Discard output buffer
    /// </summary>
    void DiscardOutBuffer();
  }
}
