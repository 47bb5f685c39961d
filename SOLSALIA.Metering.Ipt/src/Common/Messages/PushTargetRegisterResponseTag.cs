/*
 * Byte result of registering a push target, which can also be Denied.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushTargetRegisterResponseTag : byte
    {
        Error = 0x00,
        Success = 0x01,
        Denied = 0x02
    }
}
