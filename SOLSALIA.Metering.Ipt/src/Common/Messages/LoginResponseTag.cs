/*
 * Byte result codes for a login, with 0x01 as success and the failure reasons numbered with gaps
 * up to 0x0E.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum LoginResponseTag : byte
    {
        Unknown = 0x00,
        Success = 0x01,
        AccountUnknown = 0x02,
        PasswordInvalid = 0x03,
        RejectedLinkOperationAlreadyActive = 0x04,
        AccountLocked = 0x0D,
        MasterDisturbed = 0x0E
    }
}
