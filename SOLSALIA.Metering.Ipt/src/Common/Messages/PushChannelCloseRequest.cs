/*
 * Asks the IP-T master to close the push channel with the given number, which is fixed at
 * construction.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushChannelCloseRequest : IptMessage
    {
        public PushChannelCloseRequest(uint channelNumber)
        {
            ChannelNumber = channelNumber;
        }

        public uint ChannelNumber { get; }
    }
}
