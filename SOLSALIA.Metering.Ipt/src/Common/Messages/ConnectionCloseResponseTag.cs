/*
 * Byte codes a server returns when asked to close a connection.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum ConnectionCloseResponseTag : byte
    {
        DisconnectedSuccessfully = 0x01,
        DisconnectForbidden = 0x02,
        ConnectionIdInvalid = 0x03
    }
}
