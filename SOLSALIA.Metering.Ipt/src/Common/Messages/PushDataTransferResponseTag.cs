/*
 * Byte result for each data block; PushChannel treats anything other than Success as failure.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushDataTransferResponseTag : byte
    {
        ErrorNotPossible = 0x00,
        Success = 0x01,
        ErrorTargetUndefined = 0x02,
        ErrorTargetConnectionBroken = 0x03
    }
}
