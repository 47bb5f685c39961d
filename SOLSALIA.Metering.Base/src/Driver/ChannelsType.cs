namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Only SpecifiedChannels relies on a list of channels given by the caller.
  /// </summary>
  public enum ChannelsType
  {
    /// <summary>
    /// read all existing channels within response target buffers
    /// </summary>
    AllExistingChannels,

    /// <summary>
    /// read all current configured channels from the device
    /// </summary>
    ConfiguredChannels,

    /// <summary>
    /// read a list of specific channels
    /// </summary>
    SpecifiedChannels
  }
}
