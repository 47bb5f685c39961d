/*
 * Exposes byte 1 of a MAC command buffer as DutyCyclePl; the default constructor allocates two
 * zeroed bytes and sets Cid to DutyCycle.
 */
using System;
using System.Collections.Generic;

namespace LoRaLib.Mac.Commands
{
    public class DutyCycleReq : MacCommand
    {
        public DutyCycleReq()
        {
            this.Buffer = new byte[2];
            this.Cid = MacCommandId.DutyCycle;

        }

        public byte DutyCyclePl { get {
                return this.Buffer[1];
            }
        set {
                this.Buffer[1] = value;
            }
        }

        public DutyCycleReq(IEnumerable<byte> buffer) : base(buffer)
        {
        }
    }
}
