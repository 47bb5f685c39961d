/*
 * Describes one unit of work for a meter device and carries its outcome back. The work is either a
 * custom async action or a typed request with register values. The caller gets back a result or
 * exception, plus an event it can await until the work finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using SOLSALIA.Common.Utils;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
  public class DeviceRequest
  {
    /// <summary>
    /// Action requests always get type Action. Both constructors start with an empty values list,
    /// so callers can add to it at once.
    /// </summary>
    public DeviceRequest(BaseMeterDevice device, Func<BaseMeterDevice, Task<object>> action, CancellationToken ct)
    {
      Device = device;
      Action = action;
      Type = DeviceRequestType.Action;
      CancellationToken = ct;
      Values = new List<DeviceRequestValue>();
    }

    /// <summary>
    /// Typed requests leave Action null.
    /// </summary>
    public DeviceRequest(BaseMeterDevice device, DeviceRequestType type, CancellationToken ct)
    {
      Device = device;
      Type = type;
      CancellationToken = ct;
      Values = new List<DeviceRequestValue>();
    }

    public BaseMeterDevice Device { get; private set; }

    public DeviceRequestType Type { get; private set; }

    public CancellationToken CancellationToken { get; private set; }

    public List<DeviceRequestValue> Values { get; private set; }

    public Func<BaseMeterDevice, Task<object>> Action { get; private set; }

    public object ActionResult { get; set; }

    public AsyncManualResetEvent FinshedEvent { get; } = new AsyncManualResetEvent();

    public Exception Exception { get; set; }

    public override string ToString()
    {
      // An exception takes precedence over any result, and a null result prints as "no result".
      if (Exception != null) return string.Format("{0} - {1}", Type, Exception.Message);
      return string.Format("{0} - {1}", Type, ActionResult ?? "no result");
    }

  }

  public class DeviceRequestValue
  {
    public Obis.ObisId Register { get; set; }

    public object Value { get; set; }
  }
}
