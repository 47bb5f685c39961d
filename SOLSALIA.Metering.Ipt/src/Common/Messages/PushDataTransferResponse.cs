/*
 * Holds only the master's result tag for a data transfer request.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public class PushDataTransferResponse
    {
        public PushDataTransferResponseTag Response { get; set; }
    }
}
