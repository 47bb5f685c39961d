using System.Linq;

namespace LoRaLib.Mac
{
    /// <summary>
    /// Fhdr is created up front, so a new payload never has a null header.
    /// </summary>
    public class MacPayload
    {
        public MacPayload()
        {
            this.Fhdr = new FrameHeader();
        }

        public FrameHeader Fhdr { get; set; }

        /// <summary>
        /// Nullable so a frame without a port can be told apart from port 0.
        /// </summary>
        public byte? FPort { get; set; }

        public byte[] FrmPayload { get; set; }

        public byte[] FrmPayloadPlain { get; set; }

        /// <summary>
        /// Decoded FrmPayload as string (NOT hex, from bytes encoded ASCII to string)
        /// </summary>
        public string FrmPayloadString { get; set; }
    }
}
