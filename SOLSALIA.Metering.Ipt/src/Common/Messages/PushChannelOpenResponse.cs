/*
 * Holds the master's reply to an open request; every field is settable after construction.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushChannelOpenResponse
    {
        public PushChannelOpenResponseTag Response { get; set; }

        public ushort MaxPacketSize { get; set; }

        public uint ChannelNumber { get; set; }

        public uint DataSourceId { get; set; }
    }
}
