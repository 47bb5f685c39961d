using SOLSALIA.Common.Utils.Log;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Describes a driver and creates instances of it, each with the logger passed to CreateInstance.
  /// CommonParameters apply to every action listed in Actions.
  /// </summary>
  public interface IDeviceDriverInfo
  {
    /// <summary>
    /// Create an device driver instance
    /// </summary>
    /// <param name="logger">Logger</param>
    /// <returns></returns>
    IDeviceDriver CreateInstance(ILogger logger);

    /// <summary>
    /// Device Type handled by Driver (OMS PrimaryId / VIF.DeviceType)
    /// </summary>
    DeviceType Type { get; }


    /// <summary>
    /// Array of device actions handled by this driver
    /// </summary>
    DeviceActionDefinition[] Actions { get; }


    /// <summary>
    /// Array of device parameters that are shared among all device actions of this driver
    /// </summary>
    DeviceParameterDefinition[] CommonParameters { get; }
  }
}
