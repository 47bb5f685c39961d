/*
 * Declares per-device hooks for building password-bearing write and clock commands and parsing
 * clock replies, plus device settings: retry counts, timeouts, block size, baud rates and a time
 * source.
 */
using System;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public interface IIec1107DeviceSpecifica
    {
        string CreateWriteDateTimeCommand(string password);

        string CreateReadDateTimeCommand(string password);

        DateTime ParseDateTime(string rawDateTime);

        /// <summary>
        /// Overload for replies giving date and time as separate strings, unlike the single
        /// combined string above.
        /// </summary>
        DateTime ParseDateTime(string rawDate, string rawTime);

        string CreateWriteCommand(string id, string value, string password);

        int ReadIdentRetryCount { get; }

        int BccErrorRetryCount { get; }

        bool ReadBlockProfile { get; }

        bool AckForB0 { get; }

        int BlockSize { get; }

        TimeSpan DefaultTimeout { get; }

        TimeSpan ProfileBlockTimeout { get; }

        SOLSALIA.Metering.Base.ITimeProvider TimeProvider { get; }

        byte GetListId(string ident);

        int StartBaudrate { get; }
        int DataBaudrate { get; }
    }
}
