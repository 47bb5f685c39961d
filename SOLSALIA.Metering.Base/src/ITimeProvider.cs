using System;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Controllable Time Provider (i.e. to be able to mock time)
  /// </summary>
  public interface ITimeProvider
  {
    /// <summary>
    /// Read the current time through this instead of DateTime.Now, so tests can control it.
    /// </summary>
    DateTime Now { get; }
  }
}
