/*
 * Wraps a MAC command buffer; the default constructor builds the one-byte buffer holding 6.
 */
using System.Collections.Generic;

namespace LoRaLib.Mac.Commands
{
    public class DevStatusReq : MacCommand
    {
        public DevStatusReq() : base(new byte[] { 6 })
        {
            
        }
        public DevStatusReq(IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
