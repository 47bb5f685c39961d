/*
 * A link check request is only its command byte; the default constructor supplies 2 as that byte.
 */
using System;

namespace LoRaLib.Mac.Commands
{
    [Serializable]
    public class LinkCheckReq : MacCommand
    {
        public LinkCheckReq()
            : base(new byte[] {2})
        {
        }

        public LinkCheckReq(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
