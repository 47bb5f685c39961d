using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using LoRaLib.Mac;
using LoRaLib.Mac.Commands;
using LoRaLib.Udp;

namespace LoRaLib.Phy
{
    /// <summary>
    /// Outgoing packet. Payload and the command list start empty, so AddMacCommand and
    /// GetMacCommands never meet a null list.
    /// </summary>
    public class DownlinkPacket : ILinkPacket
    {
        public DownlinkPacket()
        {
            this.Payload = new byte[0];
            this.MacCommands = new List<byte[]>();
        }


        /// <summary>
        /// For downlinks, the radio time is taken to be when the packet went to the gateway.
        /// </summary>
        public DateTime RadioAt => this.SentToGatewayAt;

        /// <summary>
        /// Millisecond resolution: packets created in the same millisecond share an id.
        /// </summary>
        public string PacketId => $"{this.CreatedAt:yyyyMMddHHmmssfff}";

        /// <summary>
        /// This is the time where this downlink packet object was created and payload etc was set
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// This is the time where the packet was assembled fully and sent from the UDP layer to the device
        /// </summary>
        public DateTime SentToGatewayAt { get; set; }

        /// <summary>
        /// Set the delay for sending the message, use TimeToLive or this, not both
        /// </summary>
        public byte? DelayInSeconds { get; set; }

        public MessageType MessageType { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>
        /// Use FPort or MacCommands, not both
        /// </summary>
        public byte? FPort { get; set; }

        /// <summary>
        /// As we can only send DW, we can send back an Ack if the client is requesting one clientside
        /// </summary>
        public bool SetAck { get; set; }


        /// <summary>
        /// How long will the packet live?
        /// Will be discarded if not sent withing TTL
        /// </summary>
        public TimeSpan TimeToLive { get; set; }

        /// <summary>
        /// Has this packet expired time wise?
        /// </summary>
        public bool IsExpired => this.CreatedAt + this.TimeToLive < DateTime.UtcNow;

        /// <summary>
        /// Optional sequence number
        /// </summary>
        public long SequenceNo { get; set; }

        /// <summary>
        /// Raw command buffers. The first byte of each one picks the type in GetMacCommands.
        /// </summary>
        private List<byte[]> MacCommands { get; set; }

        public void AddMacCommand(MacCommand mac)
        {
            this.MacCommands.Add(mac.Buffer);
        }

        /// <summary>
        /// Lazy: buffers are decoded only while the caller iterates. Ids without a case are skipped
        /// silently. An empty buffer throws at index 0. Adding commands during iteration throws,
        /// because the list changes under the enumerator.
        /// </summary>
        public IEnumerable<MacCommand> GetMacCommands()
        {
            foreach (var mac in this.MacCommands)
            {
                MacCommandId cid = (MacCommandId)mac[0];
                switch (cid)
                {
                    // LinkCheck maps to its answer type; the other cases map to request types, as
                    // a downlink carries them.
                    case MacCommandId.LinkCheck:
                        yield return new LinkCheckRes(mac);
                        break;
                    case MacCommandId.LinkAdr:
                        yield return new LinkAdrReq(mac);
                        break;
                    case MacCommandId.DevStatus:
                        yield return new DevStatusReq(mac);
                        break;
                    case MacCommandId.DutyCycle:
                        yield return new DutyCycleReq(mac);
                        break;
                    case MacCommandId.NewChannel:
                        yield return new NewChannelReq(mac);
                        break;
                    case MacCommandId.RxParamSetup:
                        yield return new RxParamSetupReq(mac);
                        break;
                    case MacCommandId.RxTimingSetup:
                        yield return new RxTimingSetupReq(mac);
                        break;
                }
            }
        }


        public PhyPayload PhyPayload { get; set; }

        /// <summary>
        /// This is the user's input that must be encoded into a phypayload
        /// </summary>
        public string JsonPayload { get; set; }

        /// <summary>
        /// Include this packet if its a response to someone
        /// </summary>
        public PhyPayload ForUplinkRequest { get; set; }

        /// <summary>
        /// This is the runtime udp frame properties
        /// </summary>
        public SemtechTxpk Txpk { get; set; }

        /// <summary>
        /// To which gw should it be sent? Leave empty if unsure
        /// </summary>
        public string GatewayId { get; set; }

        /// <summary>
        /// Kept apart from the FrameHeader flag, which is held in FCtrl bit 4.
        /// </summary>
        public bool FPending { get; set; }

        /// <summary>
        /// Used to find and send it to the correct IoT device
        /// </summary>
        public string DevEui { get; set; }
    }
}
