namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Driver model type named by the driver contracts; it carries no members yet.
  /// </summary>
  public class DeviceActionDefinition
  {
  }
}
