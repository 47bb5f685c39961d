/*
 * Contract tying a PhyPayload to creation and radio timestamps, a packet identifier, a device EUI
 * and JSON text.
 */
using System;

namespace LoRaLib.Phy
{
    public interface ILinkPacket
    {
        DateTime CreatedAt { get; }

        DateTime RadioAt { get; }

        string PacketId { get; }

        PhyPayload PhyPayload { get; set; }

        string DevEui { get; set; }

        string JsonPayload { get; set; }
    }
}
