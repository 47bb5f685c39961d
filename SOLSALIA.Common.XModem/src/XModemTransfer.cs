/*
 * Runs one complete send over a stream. It announces the wait, waits for the receiver's hello,
 * then sends 1024-byte blocks in order and raises progress before each attempt, and finishes with
 * the end byte. The result is false on no hello, on five failed attempts at one block, or on any
 * exception.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Common.XModem
{
    public class XModemTransfer
    {
        public event EventHandler<FirmwareTransferProgressEventArgs> ProgressHandler;

        public TimeSpan WaitForHelloTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan SendBlockTimeout { get; set; } = TimeSpan.FromSeconds(15);

        public async Task<bool> Send(Stream stream, byte[] data, CancellationToken token)
        {
            try
            {
                var xmodem = new XModem(stream);
                ProgressHandler?.Invoke(this, new FirmwareTransferProgressEventArgs(FirmwareTransferProgressEventArgs.TransferStatus.WaitingForHello));
                if (!await xmodem.WaitForHello(WaitForHelloTimeout, token))
                {
                    return false;
                }

                var blockRepeats = 0;
                var block = 0;
                // Rounds up, so 2500 bytes give 3 blocks.
                var totalBlocks = (data.Length + 1023) / 1024;
                // Empty data sends no blocks and goes straight to the end byte.
                while (block * 1024 < data.Length)
                {
                    ProgressHandler?.Invoke(this, new FirmwareTransferProgressEventArgs(block, totalBlocks));
                    // A failed attempt resends the same block. The counter resets after each ACK,
                    // so the limit of five applies per block.
                    if (await xmodem.SendBlock(data, block, SendBlockTimeout, token)) 
                    {
                        block++;
                        blockRepeats = 0;
                    }
                    else if (++blockRepeats >= 5)
                    {
                        return false;
                    }
                }

                // The reply to the end byte does not change the result, but a timeout waiting for
                // it throws and gives false.
                await xmodem.SendEnd(SendBlockTimeout, token);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
