using System;
using System.Collections.Generic;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.LMN.HDLC
{
    /// <summary>
    /// An HDLC frame of format type 3 (IEC 62056-46) as used on the wired LMN interface (BSI TR-03109-1):
    /// flag 7E, format field A0xx with the segmentation bit and an 11 bit length, one-byte destination and
    /// source addresses (address &lt;&lt; 1 | 1), control, HCS (when an information field follows), information,
    /// FCS, flag 7E. HCS and FCS are CRC-16/X.25, low byte first.
    /// </summary>
    public class HdlcFrame
    {
        /// <summary>
        /// The opening and closing flag of every frame; Parse expects the bytes between two flags,
        /// without either flag.
        /// </summary>
        public const byte Flag = 0x7E;
        public const int MaxInfoLength = 128;

        public const byte MasterAddress = 0x01;
        public const byte UnassignedAddress = 0x00;
        public const byte BroadcastAddress = 0x7F;

        // U-frame controls with the poll/final bit set
        public const byte Snrm = 0x93;
        public const byte Disc = 0x53;
        public const byte Ua = 0x73;
        public const byte Dm = 0x1F;
        public const byte Ui = 0x13;

        public byte Destination { get; set; }

        public byte Source { get; set; }

        public byte Control { get; set; }

        /// <summary>More segments of the same message follow.</summary>
        public bool Segmented { get; set; }

        public byte[] Info { get; set; } = new byte[0];

        /// <summary>
        /// I-frames have bit 0 clear. S- and U-frames have it set.
        /// </summary>
        public bool IsInformation => (Control & 0x01) == 0;

        /// <summary>
        /// The mask 0x0F ignores N(R) and the poll/final bit 0x10, so any RR frame matches.
        /// </summary>
        public bool IsReceiveReady => (Control & 0x0F) == 0x01;

        public int SendSequence => (Control >> 1) & 0x07;

        public int ReceiveSequence => (Control >> 5) & 0x07;

        public static byte InformationControl(int sendSequence, int receiveSequence)
        {
            // Both sequence numbers are taken mod 8, and the poll bit 0x10 is always set. Example:
            // N(S)=2 and N(R)=3 give 0x60 | 0x10 | 0x04 = 0x74.
            return (byte)(((receiveSequence & 7) << 5) | 0x10 | ((sendSequence & 7) << 1));
        }

        public static byte ReceiveReadyControl(int receiveSequence)
        {
            // Example: N(R)=5 gives 0xA0 | 0x11 = 0xB1.
            return (byte)(((receiveSequence & 7) << 5) | 0x11);
        }

        public byte[] ToBytes()
        {
            // The length counts every byte between the flags: format 2, addresses 2, control 1 and
            // FCS 2 make 7. Info adds its own length plus 2 for the HCS. Example: 4 info bytes
            // give 13 = 0x0D, so the format bytes are A0 0D. Only 11 bits fit.
            var length = 7 + (Info.Length > 0 ? Info.Length + 2 : 0);
            var frame = new List<byte>
            {
                Flag,
                (byte)(0xA0 | (Segmented ? 0x08 : 0) | ((length >> 8) & 0x07)),
                (byte)length,
                (byte)((Destination << 1) | 1),
                (byte)((Source << 1) | 1),
                Control,
            };
            if (Info.Length > 0)
            {
                // The HCS must be added before the info, because the FCS then covers the HCS as
                // well.
                AddCrc(frame);
                frame.AddRange(Info);
            }

            AddCrc(frame);
            frame.Add(Flag);
            return frame.ToArray();
        }

        /// <summary>
        /// Parses the bytes between the flags; null when the frame is damaged.
        /// </summary>
        public static HdlcFrame Parse(byte[] content)
        {
            // The 11-bit length must equal the number of bytes between the flags. The FCS in the
            // last two bytes covers everything before it.
            if (content.Length < 7 || (content[0] & 0xF0) != 0xA0 || (((content[0] & 0x07) << 8) | content[1]) != content.Length
                || Crc16X25.Calculate(content, 0, content.Length - 2) != ReadCrc(content, content.Length - 2))
            {
                return null;
            }

            var frame = new HdlcFrame
            {
                Segmented = (content[0] & 0x08) != 0,
                Destination = (byte)(content[2] >> 1),
                Source = (byte)(content[3] >> 1),
                Control = content[4],
            };
            if (content.Length > 7)
            {
                // An info field needs 5 header bytes, a 2-byte HCS, at least 1 info byte and a
                // 2-byte FCS, so 10 bytes at least. The HCS covers bytes 0 to 4.
                if (content.Length < 10 || Crc16X25.Calculate(content, 0, 5) != ReadCrc(content, 5))
                {
                    return null;
                }

                // The info lies between the HCS at bytes 5 and 6 and the FCS in the last two
                // bytes.
                frame.Info = new byte[content.Length - 9];
                Array.Copy(content, 7, frame.Info, 0, frame.Info.Length);
            }

            return frame;
        }

        private static void AddCrc(List<byte> frame)
        {
            var data = frame.ToArray();
            // The CRC starts at 1 so that the opening flag is left out. It covers everything added
            // so far.
            var crc = Crc16X25.Calculate(data, 1, data.Length - 1);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
        }

        private static ushort ReadCrc(byte[] data, int index)
        {
            return (ushort)(data[index] | (data[index + 1] << 8));
        }
    }
}
