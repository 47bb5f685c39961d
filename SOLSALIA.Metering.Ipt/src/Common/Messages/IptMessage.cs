namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    /// <summary>
    /// Base of the IP-T messages that a client sends to the IP-T master.
    /// </summary>
    public abstract class IptMessage
    {
    }
}
