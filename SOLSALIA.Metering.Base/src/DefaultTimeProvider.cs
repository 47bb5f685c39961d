using System;

namespace SOLSALIA.Metering.Base
{
  /// <summary>
  /// Time provider giving the local time
  /// </summary>
  public class DefaultTimeProvider : ITimeProvider
  {
    /// <summary>
    /// Local clock time; it jumps when daylight saving time starts or ends.
    /// </summary>
    public DateTime Now => DateTime.Now;
  }
}
