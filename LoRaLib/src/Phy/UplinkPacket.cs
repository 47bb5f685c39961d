using System;
using System.Collections.Generic;
using System.Linq;
using LoRaLib.Udp;

namespace LoRaLib.Phy
{
    /// <summary>
    /// Incoming packet. The same frame can be heard several times, so each rxpk is kept.
    /// </summary>
    public class UplinkPacket : ILinkPacket
    {
        public UplinkPacket(PhyPayload phyPayload, SemtechRxpk rxpk)
        {
            this.PhyPayload = phyPayload;
            // Seeded with the first frame, so the list is never empty unless callers clear it.
            this.RxpkFrames = new List<SemtechRxpk> { rxpk };
        }

        /// <summary>
        /// Millisecond resolution: packets created in the same millisecond share an id.
        /// </summary>
        public string PacketId => $"{this.CreatedAt:yyyyMMddHHmmssfff}";

        /// <summary>
        /// When was this package created => This is the time from the lns where this packet was created
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Multiple entries because we might receive multiple rxpk frames no matter wich gateway is receiving the message
        /// </summary>
        public List<SemtechRxpk> RxpkFrames { get; set; }

        public PhyPayload PhyPayload { get; set; }

        public string DevEui { get; set; }

        /// <summary>
        /// This is the data payload sent to the device as json
        /// </summary>
        public string JsonPayload { get; set; }

        /// <summary>
        /// This is the time where the application has received the message of the LNS
        /// </summary>
        public DateTime ReceivedOnApplicationAt { get; set; }

        /// <summary>
        /// This is the time where the application has processed the message and sent it to the callback
        /// </summary>
        public DateTime ProcessedByApplicationAt { get; set; }

        /// <summary>
        /// This is the time where the radio has received the packet
        /// </summary>
        public DateTime RadioAt => this.GetLastRxpk()?.CreatedAt ?? DateTime.MinValue;

        public void AddRxpk(SemtechRxpk rxpk)
        {
            this.RxpkFrames.Add(rxpk);
            // The oldest frame by insertion order goes first, not the one with the oldest
            // timestamp.
            if (this.RxpkFrames.Count > 20)
            {
                this.RxpkFrames.RemoveAt(0); // Keep only last 20 rxpk frames, only keep what we need with a bit of overhead
            }
        }

        /// <summary>
        /// Null when no frame came from that gateway. OrderBy is stable, so on equal timestamps the
        /// one added last wins.
        /// </summary>
        public SemtechRxpk GetLastRxpk(string gatewayId)
        {
            return this.RxpkFrames.OrderBy(rx => rx.Timestamp).Where(p => p.GatewayId == gatewayId).LastOrDefault();
        }

        public SemtechRxpk GetLastRxpk()
        {
            // Null only if the list was emptied; RadioAt then falls back to DateTime.MinValue.
            return this.RxpkFrames.OrderBy(rx => rx.Timestamp).LastOrDefault();
        }
    }
}
