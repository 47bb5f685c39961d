namespace DRATEVEX.BaseMeter.View
{
    /// <summary>Enum for a power option at a display.</summary>
    public enum DisplayPower
    {
        /// <summary>No power.</summary>
        Off,

        /// <summary>A limited power.</summary>
        OneHour,

        /// <summary>A permanent connection.</summary>
        Permanent
    }

    /// <summary>Status connecting of LMN meter.</summary>
    public enum LmnMeterStatus
    {
        /// <summary>Offline.</summary>
        Offline,

        /// <summary>Connect via sml.</summary>
        ConnectingSml,

        /// <summary>Connect tls.</summary>
        ConnectingSmlTls,

        /// <summary>Connect failed.</summary>
        ConnectFailed,

        /// <summary>Connect sym.</summary>
        ConnectingSym,

        /// <summary>Disconnect.</summary>
        Disconnecting,

        /// <summary>Sending crypto parameters.</summary>
        SendingCryptoParameters,

        /// <summary>Connected sml mode.</summary>
        ConnectedSml,

        /// <summary>Connected tls mode.</summary>
        ConnectedSmlTls,

        /// <summary>Connect start.</summary>
        ConnectTls_SendClientHello,

        /// <summary>Connect receiving the hello.</summary>
        ConnectTls_ReceiveServerHello,

        /// <summary>Connect key exchange.</summary>
        ConnectTls_SendClientKeyExchange,

        /// <summary>Connect change cipher.</summary>
        ConnectTls_SendClientChangeCipherSpec,

        /// <summary>Connect finished.</summary>
        ConnectTls_SendClientFinished,

        /// <summary>Connect confirming.</summary>
        ConnectTls_ReceiveChangeCipherSpecAndFinished
    }
}
