using SOLSALIA.Metering.Base.Data;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Contract for one device driver instance. Open comes first, with the connection and the device
  /// master data, and returns a stream; Close ends the session. ReadParameters is required before
  /// WriteParameters, and WriteParameters returns true when the device needs a restart. For both
  /// time series reads the end is exclusive, so consecutive reads can pass the previous end as the
  /// next start without reading a value twice: [10:00, 10:15) and then [10:15, 10:30) cover each
  /// quarter-hour value once. ReadEventLog states no such rule for until. Every call takes a
  /// CancellationToken, and all range bounds are DeviceTime values, not DateTime.
  /// </summary>
  public interface IDeviceDriver
  {
    /// <summary>
    /// Initialize and prepare the device driver instance for communication with the device
    /// </summary>
    /// <param name="meterStream">Communication connection to the device</param>
    /// <param name="deviceMasterData">Device Communication Data (addresses, passwords, etc...)</param>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task<IMeterCommStreamAsync> Open(IMeterCommStreamAsync meterStream, DeviceMasterData deviceMasterData, CancellationToken token);

    /// <summary>
    /// Terminate or close the connection with the device
    /// </summary>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task Close(CancellationToken token);

    /// <summary>
    /// Read device information (including manufacturer, serial number, type, versions, and an optional list of sensors)
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">Cancellation Token</param>
    /// <returns>Device info (including an optional list of sensors)</returns>
    Task<DeviceInfo> ReadDeviceInfo(DeviceAction action, CancellationToken token);

    /// <summary>
    /// Read the current system date and time
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">CancellationToken</param>
    /// <returns></returns>
    Task<ReadDateTimeResult> ReadDateTime(DeviceAction action, CancellationToken token);

    /// <summary>
    /// Write the current system date and time
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task WriteDateTime(DeviceAction action, CancellationToken token);

    /// <summary>
    /// Read a stored list on the device (billing period value, etc)
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task<BillingList> ReadList(DeviceAction action, CancellationToken token);

    /// <summary>
    /// Read a time series from a device (storage, load profile, etc)
    /// </summary>
    /// <param name="action"></param>
    /// <param name="start">start of the interval to be retrieved</param>
    /// <param name="end">end of the interval to be retrieved NOTE: end is exclusive!</param>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task<TimeSeries<TimeSeriesValue>> ReadTimeSeries(DeviceAction action, DeviceTime start, DeviceTime end, CancellationToken token);

    /// <summary>
    /// Read a signed time series from a device (storage, load profile, etc)
    /// </summary>
    /// <param name="action"></param>
    /// <param name="start">start of the interval to be retrieved</param>
    /// <param name="end">end of the interval to be retrieved NOTE: end is exclusive!</param>
    /// <param name="token">Cancellation Token</param>
    /// <returns></returns>
    Task<TimeSeries<TimeSeriesValueSig>> ReadTimeSeriesSigned(DeviceAction action, DeviceTime start, DeviceTime end, CancellationToken token);

    /// <summary>
    /// Read event log entries of the device from a given time range
    /// </summary>
    /// <param name="action"></param>
    /// <param name="from">start of the event log</param>
    /// <param name="until">end of the event log</param>
    /// <param name="token">Cancellation token</param>
    /// <returns></returns>
    Task<EventLogItem[]> ReadEventLog(DeviceAction action, DeviceTime from, DeviceTime until, CancellationToken token);

    /// <summary>
    /// Read driver/device parameter associated arrays (required before WriteParameters)
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">Cancellation Token</param>
    /// <returns>Array of writeable Device Parameters</returns>
    Task<DeviceParameter[]> ReadParameters(DeviceAction action, CancellationToken token);

    /// <summary>
    /// Driver/Device specific action to configure the device
    /// </summary>
    /// <param name="action"></param>
    /// <param name="token">Cancellation Token</param>
    /// <returns>true, if restart is required</returns>
    Task<bool> WriteParameters(DeviceAction action, CancellationToken token);
  }
}
