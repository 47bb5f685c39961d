/*
 * Byte result of a logout; Success (0x01) is the only value defined.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum LogoutResponseTag : byte
    {
        Success = 0x01
    }
}
