/*
 * Reply type for closing a push channel; it carries no fields.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushChannelCloseResponse
    {
    }
}
