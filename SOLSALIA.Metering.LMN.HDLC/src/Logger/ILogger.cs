namespace SOLSALIA.Metering.LMN.HDLC.Logger
{
    /// <summary>
    /// The logger that the application hands to the local metrological network.
    /// </summary>
    public interface ILogger : SOLSALIA.Common.Utils.Log.ILogger
    {
    }
}
