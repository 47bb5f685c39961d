/*
 * Asks the IP-T master to open a push channel to the named target with a timeout, both fixed at
 * construction.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushChannelOpenRequest : IptMessage
    {
        public PushChannelOpenRequest(string targetName, ushort timeout)
        {
            TargetName = targetName;
            Timeout = timeout;
        }

        public string TargetName { get; }

        public ushort Timeout { get; }
    }
}
