namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    /// <summary>
    /// Members take the default values 0, 1 and 2, so the digit in a name is not its value: casting
    /// W5 to int gives 2, not 5.
    /// </summary>
    public enum WriteCommand
    {
        /// <summary>
        /// DirectWrite
        /// </summary>
        W1,
        /// <summary>
        /// Request with Access account (5 characters), password (10 characters) and access level.
        /// Access level: A (default), S (extended), U (service, factory default).
        /// The request originates from a specified access account and this follows from the physical
        /// PIN protection mechanism. This is followed by a “set message” which could be the response
        /// to a challenge of known accuracy.
        /// </summary>
        W2,
        /// <summary>
        /// The readout device transmits the password in ASCII coding. If the password was correct, the
        /// meter acknowledges with the “ACKNOWLEDGMENT” command.First, the operation is prepared
        /// with the LogOn command which is followed by the actual command.The relevant ID and the
        /// associated data object are directly transferred to the DLMS-A-XDR coding with these
        /// commands. The entire data object is the record structure must therefore already be available
        /// in binary format before sending.
        /// </summary>
        W5,
    }
}
