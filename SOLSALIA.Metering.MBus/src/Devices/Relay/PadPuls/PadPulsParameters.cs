namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     Parameters-Liste for an MBus-Relay
    /// </summary>
    public class PadPulsParameters
    {
        /// <summary>
        ///     Gets or sets the address
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        ///     Gets or sets the primary address
        /// </summary>
        public byte PrimaryAddress { get; set; }

        /// <summary>
        ///     Gets or sets the meter version
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        ///     Gets or sets the adapter medium
        /// </summary>
        public MBusMedium Medium { get; set; }

        /// <summary>
        ///     Gets or sets the value information field (VIF)
        /// </summary>
        public PadPulsVif Vif { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the port sampling mode is long or short (1 sec.)
        /// </summary>
        public bool LongSampling { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the tariff A is set
        /// </summary>
        public bool TariffA { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the tariff B is set
        /// </summary>
        public bool TariffB { get; set; }

        /// <summary>
        ///     Gets or sets the port number
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     Gets or sets the counter value
        /// </summary>
        public long CurrentCounter { get; set; }

        /// <summary>
        ///     Gets or sets the numerator of pulse increment
        /// </summary>
        public byte NumeratorOfPulseIncrement { get; set; }

        /// <summary>
        ///     Gets or sets the denominator of pulse increment
        /// </summary>
        public byte DenominatorOfPulseIncrement { get; set; }

        /// <summary>
        ///     Gets or sets the port status
        /// </summary>
        public PadPulsPortStatus PortStatus { get; set; }

        /// <summary>
        ///     Gets or sets the status
        /// </summary>
        public PadPulsStatus Status { get; set; }

        /// <summary>
        ///     Returns a string that represents the current Object
        /// </summary>
        /// <returns>the string representative value</returns>
        public override string ToString()
        {
            // Only the address, medium, VIF, port, pulse increment and counter appear in this
            // text. Version, primary address, tariff flags and both status values are left out.
            return $"{Address}, {Medium}, {Vif}, " +
                   $"Port {Port}, {NumeratorOfPulseIncrement}/{DenominatorOfPulseIncrement}, " +
                   $"Value: {CurrentCounter}";
        }
    }
}
