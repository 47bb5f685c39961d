/*
 * Exposes a three-byte link check answer: after the command byte, Margin and GwCnt each read and
 * write one raw byte, Buffer[1] and Buffer[2], with no conversion.
 */
using System;

namespace LoRaLib.Mac.Commands
{
    [Serializable]
    public class LinkCheckRes : MacCommand
    {
        public LinkCheckRes()
        {
            Buffer = new byte[3];
            Cid = MacCommandId.LinkCheck;
        }

        public LinkCheckRes(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte Margin
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }

        public byte GwCnt
        {
            get { return Buffer[2]; }
            set { Buffer[2] = value; }
        }
    }
}
