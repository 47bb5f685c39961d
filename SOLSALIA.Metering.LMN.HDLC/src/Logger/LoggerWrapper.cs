namespace SOLSALIA.Metering.LMN.HDLC.Logger
{
    /// <summary>
    /// Writes named log entries to a logger, when one is set.
    /// </summary>
    public class LoggerWrapper
    {
        private readonly string name;

        public LoggerWrapper(string name)
        {
            this.name = name;
        }

        public ILogger Logger { get; set; }

        /// <summary>
        /// Entries are written as "name: message". Nothing is written while Logger is null.
        /// </summary>
        public void LogInfo(string format, params object[] args)
        {
            Logger?.Info(name + ": " + format, args);
        }

        public void LogError(string message)
        {
            Logger?.Error(name + ": " + message, null);
        }
    }
}
