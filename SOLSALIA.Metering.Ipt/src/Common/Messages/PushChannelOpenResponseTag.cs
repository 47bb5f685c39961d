/*
 * Byte result of opening a push channel; PushChannel continues only on Success.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushChannelOpenResponseTag : byte
    {
        ErrorTargetNotReachable = 0x00,
        Success = 0x01,
        ErrorTargetUndefined = 0x02
    }
}
