/*
 * Connects a LocalMeterNetwork to meters over either an RS-485 serial port or a TCP socket,
 * handing it a stream over that transport. Each start method first calls Stop, then opens its
 * transport, starts the network on it and records the Mode. Stop uses Mode to decide which handle
 * to close, and the running flag to skip work when nothing was started. Events and the discovery
 * period pass straight through to the network.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SOLSALIA.Metering.Base;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using SOLSALIA.Metering.LMN.HDLC.Logger;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
  public class Communication
  {
    public enum ConnectionMode
    {
      Rs485,
      EthModR4,
    }

    private readonly LocalMeterNetwork lmn;
    /// <summary>
    /// Set true only at the end of a successful start, so Stop does nothing when called twice or
    /// before any start.
    /// </summary>
    private bool running;

    private SerialPort serialPort;  // using serialPort
    private TcpClient tcpClient;    // using TCP

    /// <summary>
    /// Decides which handle Stop closes. It is written only after lmn.Start, and defaults to Rs485.
    /// </summary>
    public Communication.ConnectionMode Mode { get; private set; } = ConnectionMode.Rs485;
    
    public Communication(ILogger logger)
    {
      lmn = new LocalMeterNetwork(logger);
    }

    /// <summary>
    /// The network is created once in the constructor, so these forwarded handlers stay attached
    /// across Stop and later restarts.
    /// </summary>
    public event Action<BaseMeterDevice> DeviceDiscovered
    {
      add => lmn.DeviceDiscovered += value;
      remove => lmn.DeviceDiscovered -= value;
    }

    public event Action<BaseMeterDevice> DeviceDisappeared
    {
      add => lmn.DeviceDisappeared += value;
      remove => lmn.DeviceDisappeared -= value;
    }

    public event Action<LocalMeterNetworkStatus> StatusChanged
    {
      add => lmn.StatusChanged += value;
      remove => lmn.StatusChanged -= value;
    }

    public async Task Stop()
    {
      if (!running) return;
      // The network is stopped before its transport is closed, so it no longer uses the stream
      // when the port or socket goes away.
      await lmn.Stop();

      switch (Mode)
      {
        case ConnectionMode.Rs485:
          try
          {
            // Only an open port is closed, disposed and cleared. Otherwise the field keeps its
            // reference.
            if (serialPort != null && serialPort.IsOpen)
            {
              serialPort.Close();
              serialPort.Dispose();
              serialPort = null;
            }
          }
          catch
          {
            /* ignored */
          }
          break;
        case ConnectionMode.EthModR4:
          try
          {
            if (tcpClient != null)
            {
              tcpClient.Close();
              tcpClient = null;
            }
          }
          catch
          {
            /* ignored */
          }
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }

      // Reached even when closing threw, because those exceptions are swallowed, so the object can
      // be started again.
      running = false;
    }

    public TimeSpan DiscoveryPeriode
    {
      get => lmn.DiscoveryPeriode;
      set => lmn.DiscoveryPeriode = value;
    }

    public async Task StartEthMod(string address, ushort port)
    {
      // Shuts down any earlier connection of either kind before the field is replaced.
      await Stop();
      tcpClient = new TcpClient();
      await tcpClient.ConnectAsync(address, port);
      lmn.Start(new TcpCommStreamAsync(tcpClient));
      Mode = ConnectionMode.EthModR4;
      running = true;
    }

    public async Task StartRs485 (string port, int baudrate, Boolean log = false)
    {
      await Stop();
      serialPort = new SerialPort(port, baudrate, Parity.None, 8, StopBits.One);
      serialPort.Open();
      // Each blocking read on the port gives up after 100 ms.
      serialPort.ReadTimeout = 100;
      // Only the serial path can wrap its stream in a LoggingStream.
      if (log)
      {
        lmn.Start(new LoggingStream(new SerialMeterCommStreamAsync(serialPort)));
      } else
      {
        lmn.Start(new SerialMeterCommStreamAsync(serialPort));
      }
      Mode = ConnectionMode.Rs485;
      running = true;
    }
  }
}
