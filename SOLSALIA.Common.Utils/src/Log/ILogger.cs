using System;

namespace SOLSALIA.Common.Utils.Log
{
    /// <summary>
    /// The logger that a host hands to the metering libraries.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        /// <summary>
        /// Unlike the other levels, this takes a plain message, not a format string.
        /// </summary>
        void Error(string message, Exception e);
    }
}
