/*
 * Byte result codes for opening a connection; 0x01 is the only success and 0x00 is a general
 * failure.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum ConnectionOpenResponseTag : byte
    {
        ConnectionFailed = 0x00,
        ConnectedSuccessfully = 0x01,
        TargetBusy = 0x02,
        TargetUnknown = 0x03,
        TargetUnreachable = 0x04,
        ConnectionIdInvalid = 0x05
    }
}
