/*
 * Exposes bytes 1 and 2 of a MAC command buffer as Battery and Margin. The default constructor
 * allocates three zeroed bytes and sets Cid to DevStatus.
 */
using System;
using System.Collections.Generic;

namespace LoRaLib.Mac.Commands
{
    public class DevStatusRes : MacCommand
    {
        public DevStatusRes()
        {
            this.Buffer = new byte[3];
            this.Cid = MacCommandId.DevStatus;
        }

        /// <summary>
        /// Battery and Margin index the wrapped buffer without a length check, so it needs at least
        /// three bytes.
        /// </summary>
        public DevStatusRes(IEnumerable<byte> buffer) : base(buffer)
        {
        }

        public byte Battery
        {
            get
            {
                return this.Buffer[1];
            }
            set
            {
                this.Buffer[1] = value;
            }
        }

        public byte Margin
        {
            get
            {
                return this.Buffer[2];
            }
            set
            {
                this.Buffer[2] = value;
            }
        }
    }
}
