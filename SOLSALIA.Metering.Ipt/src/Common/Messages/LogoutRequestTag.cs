/*
 * Byte reason carried by a logout request: an error or a normal logout.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum LogoutRequestTag : byte
    {
        LogoutDueToAnError = 0x00,
        NormalLogout = 0x01
    }
}
