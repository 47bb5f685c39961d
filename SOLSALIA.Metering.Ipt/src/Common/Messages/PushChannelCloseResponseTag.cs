/*
 * Byte result of closing a push channel; PushChannel never reads this value.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushChannelCloseResponseTag : byte
    {
        ErrorTargetNotReachable = 0x00,
        Success = 0x01,
        ErrorTargetUndefined = 0x02
    }
}
