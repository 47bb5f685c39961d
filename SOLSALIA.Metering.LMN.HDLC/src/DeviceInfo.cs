namespace SOLSALIA.Metering.LMN.HDLC
{
    /// <summary>
    /// A meter on the local metrological network.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>The HDLC address assigned to the meter.</summary>
        public byte HdlcAddress { get; set; }

        /// <summary>The meter's 14-byte identification, ASCII like "1DRX0012345678".</summary>
        public byte[] Ident { get; set; }
    }
}
