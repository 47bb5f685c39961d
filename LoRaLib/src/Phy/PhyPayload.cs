/*
 * Models a PHY payload as an MHDR byte, a MAC payload and a four-byte MIC. The message type lives
 * in the top three bits of Mhdr. HasAppPayload and HasMacCommands inspect the MAC payload to tell
 * whether it carries application data or MAC commands. GetMacCommands uses the latter check, then
 * picks the source bytes (FrmPayloadPlain on port 0, otherwise FOpts) and hands them to
 * Packetizer.
 */
using System;
using System.Collections.Generic;
using LoRaLib.Mac;
using LoRaLib.Mac.Commands;

namespace LoRaLib.Phy
{
    public class PhyPayload
    {
        public PhyPayload()
        {
            this.MacPayload = new MacPayload();
            this.Mic = new byte[4];
        }

        public byte Mhdr { get; set; }

        public MessageType MessageType
        {
            get => (MessageType)(this.Mhdr >> 5);
            set
            {
                var val = (byte)value;
                // Keeps the low five bits and replaces the top three, e.g. Mhdr 0x03 with type
                // value 2 gives 0x03 | 0x40 = 0x43.
                this.Mhdr = (byte)(this.Mhdr & 0x1F | (val << 5));
            }
        }

        public int MajorFrameFormat => (this.Mhdr & 3);

        public MacPayload MacPayload { get; set; }

        public byte[] Mic { get; set; }

        public bool HasAppPayload
        {
            get
            {
                if (this.MessageType != MessageType.ConfirmedDataUp && this.MessageType != MessageType.ConfirmedDataDown && this.MessageType != MessageType.UnconfirmedDataUp &&
                    this.MessageType != MessageType.UnconfirmedDataDown)
                {
                    return false;
                }

                if (this.MacPayload == null || this.MacPayload.FrmPayload == null)
                {
                    return false;
                }


                // A null FPort also passes this test, since null != 0 is true for a nullable byte,
                // so any non-empty payload then counts as application data.
                if (this.MacPayload.FPort != 0 && this.MacPayload.FrmPayload.Length != 0)
                {
                    return true;
                }

                // Reached for port 0 or an empty payload: with port 0, a 5-byte FrmPayload and
                // FOptsLen 2, the result is true.
                return this.MacPayload.FrmPayload.Length > this.MacPayload.Fhdr.FOptsLen;
            }
        }

        public bool HasMacCommands
        {
            get
            {
                // Unlike HasAppPayload this has no null checks, so MacPayload and FrmPayload must
                // be set. A port-0 payload or any nonzero FOpts length means commands are present.
                if (this.MacPayload.FPort == 0 && this.MacPayload.FrmPayload.Length != 0)
                {
                    return true;
                }

                if (this.MacPayload.Fhdr.FOptsLen != 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only set when sent to the device / client
        /// </summary>
        public MacJoinResponse MacJoinResponse { get; set; }

        /// <summary>
        /// Not set if joinresponse
        /// </summary>
        public MacJoinRequest MacJoinRequest { get; set; }

        public List<MacCommand> GetMacCommands()
        {
            // HasMacCommands runs outside the try, so its exceptions still reach the caller.
            if (!this.HasMacCommands)
            {
                return new List<MacCommand>();
            }

            try
            {
                // On port 0 the commands are the frame payload itself, read from FrmPayloadPlain;
                // otherwise they come from the FOpts bytes.
                if (this.MacPayload.FPort == 0)
                {
                    return Packetizer.ParseMacCommands(this.MessageType, this.MacPayload.FrmPayloadPlain);
                }

                return Packetizer.ParseMacCommands(this.MessageType, this.MacPayload.Fhdr.FOpts);
            }
            catch (Exception)
            {
                // Any parse failure yields an empty list, the same result as having no commands.
                return new List<MacCommand>();
            }

        }
    }
}
