/*
 * Carries one numbered data block and a transfer status over an open push channel. Only
 * DataSourceId can be set after construction, and the block array is kept as passed in.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushDataTransferRequest : IptMessage
    {
        public PushDataTransferRequest(uint channelNumber, byte blockNumber, byte[] dataBlock, PushDataTransferStatus status)
        {
            ChannelNumber = channelNumber;
            BlockNumber = blockNumber;
            DataBlock = dataBlock;
            Status = status;
        }

        public uint ChannelNumber { get; }

        public uint DataSourceId { get; set; }

        public byte BlockNumber { get; }

        public byte[] DataBlock { get; }

        public PushDataTransferStatus Status { get; }
    }
}
