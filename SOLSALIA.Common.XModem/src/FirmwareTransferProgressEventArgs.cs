/*
 * Carries the progress of a block transfer to event handlers: one constructor reports a bare
 * status, the other reports the block position and total and always sets the status to sending
 * data.
 */
namespace SOLSALIA.Common.XModem
{
    public class FirmwareTransferProgressEventArgs
    {
        public enum TransferStatus
        {
            WaitingForHello,
            SendingData
        }

        /// <summary>
        /// With this constructor both block counts keep their default of zero.
        /// </summary>
        public FirmwareTransferProgressEventArgs(TransferStatus status)
        {
            Status = status;
        }

        public FirmwareTransferProgressEventArgs(int currentBlock, int totalBlocks)
        {
            CurrentBlock = currentBlock;
            TotalBlocks = totalBlocks;
            Status = TransferStatus.SendingData;
        }

        public int CurrentBlock { get; private set; }
        public int TotalBlocks { get; private set; }
        public TransferStatus Status { get; private set; }
    }
}
