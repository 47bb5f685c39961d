/*
 * The default constructor builds the one-byte buffer holding 4; the other wraps a given buffer.
 */
using System.Collections.Generic;

namespace LoRaLib.Mac.Commands
{
    public class DutyCycleRes : MacCommand
    {
        public DutyCycleRes() : base(new byte[] { 4 })
        {
        }

        public DutyCycleRes(IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
