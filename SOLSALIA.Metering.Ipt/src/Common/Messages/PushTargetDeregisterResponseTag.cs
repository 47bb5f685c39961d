/*
 * Byte result of deregistering a push target: Error or Success.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushTargetDeregisterResponseTag : byte
    {
        Error = 0x00,
        Success = 0x01
    }
}
