/*
 * Decodes the header byte shared by version-0 frames and exposes the rest of the frame to
 * subclasses as DataRaw.
 */
using System.Linq;
using Serilog;
using Serilog.Core;

namespace SolsaliaFrameParser
{
    /// <summary>
    /// Frame structure determiend by first byte
    /// </summary>
    public abstract class SolsaliaResultVersion0 : SolsaliaResultBase
    {
        public SolsaliaResultVersion0()
        {

        }
        public SolsaliaResultVersion0(Logger log, byte[] data) : base(log, data)
        {

        }

        public static SolsaliaFrameType GetFrameType(byte[] data)
        {
            if (SolsaliaResultBase.GetVersion(data) != 0) return SolsaliaFrameType.FrameTypeUnknown;
            // Bits 2-0 carry the frame type, so 0x21 gives type 1, with the encrypted bit 5 also
            // set.
            return (SolsaliaFrameType)(data[0] & (byte)Mask.b2_0);
        }

        public SolsaliaFrameType FrameType => (SolsaliaFrameType)(HeaderRaw & (byte)Mask.b2_0);
        public bool Compressed => (HeaderRaw & 0b0000_1000) == 0b0000_1000;
        public bool HasMac => (HeaderRaw & 0b0001_0000) == 0b0001_0000;
        public bool IsEncrypted => (HeaderRaw & 0b0010_0000) == 0b0010_0000;

        /// <summary>
        /// A fresh copy without the header byte on each read; subclass offsets count from here.
        /// </summary>
        public byte[] DataRaw => data.Skip(1).ToArray();
    }
}
