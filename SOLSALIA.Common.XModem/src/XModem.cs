/*
 * Sends data over a stream in XModem-style 1029-byte frames and waits for a single reply byte
 * after each write. XModemTransfer calls WaitForHello first, then SendBlock for each block in
 * order, then SendEnd. ReceiveByte is the only reader. It throws TimeoutException when its own
 * timer expires or the stream returns no byte, and rethrows the caller's cancellation unchanged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Common.XModem
{
    public class XModem
    {
        #region consts

        const byte SOH = 0x01; // 00000001 
        const byte STX = 0x02; // 00000010 
        const byte EOT = 0x04; // 00000100 
        const byte ACK = 0x06; // 00000110 
        const byte NAK = 0x15; // 00010101 
        const byte CAN = 0x18; // 00011000 
        const byte CTRLZ = 0x1A; // 00011010 
        const byte C = 0x43; // 01000011 
        #endregion

        private readonly Stream stream;

        public XModem(Stream stream)
        {
            this.stream = stream;
        }

        public async Task<bool> WaitForHello(TimeSpan timeout, CancellationToken token)
        {
            try 
            {
                // Any byte other than C gives false, and a timeout also gives false, but caller
                // cancellation still propagates.
                return await ReceiveByte(timeout, token) == C;
            }
            catch (TimeoutException) 
            {
                return false;
            }
        }

        public async Task<bool> SendEnd(TimeSpan timeout, CancellationToken token)
        {
            stream.Write(new[] { EOT }, 0, 1);
            // Unlike WaitForHello, a missing reply here throws TimeoutException instead of
            // returning false.
            return await ReceiveByte(timeout, token) == ACK;
        }

        public async Task<bool> SendBlock(byte[] source, int blockNumber, TimeSpan timeout, CancellationToken token)
        {
            var buffer = new byte[1030];
            // Prefilling with CTRLZ pads a short last block, so 100 source bytes leave 924 padding
            // bytes before the CRC.
            ClearBuffer(buffer);
            buffer[0] = STX;
            // Wire numbers start at 1 and wrap through the byte cast, so blockNumber 255 goes out
            // as 0; the next byte is its ones' complement, so 1 pairs with 0xFE.
            buffer[1] = (byte)(blockNumber + 1);
            buffer[2] = (byte)(~buffer[1]);
            // For 2500 source bytes and blockNumber 2 this gives min(452, 1024) = 452.
            var sourceSize = Math.Min(source.Length - blockNumber * 1024, 1024);

            Array.Copy(source, blockNumber * 1024, buffer, 3, sourceSize);

            // The CRC covers all 1024 data bytes, padding included, and is stored high byte first.
            var crc = Crc16.CheckCcitt(buffer, 3, 1024);
            buffer[1027] = (byte)((crc >> 8) & 0xFF);
            buffer[1028] = (byte)(crc & 0xFF);
            stream.Write(buffer, 0, 1029);

            // Any reply other than ACK, including NAK or CAN, gives false.
            return await ReceiveByte(timeout, token) == ACK;
        }

        private void ClearBuffer(byte[] buffer)
        {
            for (var i = 0; i < buffer.Length; ++i) 
            {
                buffer[i] = CTRLZ;
            }
        }

        private async Task<byte> ReceiveByte(TimeSpan timeout, CancellationToken token)
        {
            using var timeoutTokenSource = new CancellationTokenSource(timeout);
            // The read stops when either the timeout or the caller's token fires.
            using var mainTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutTokenSource.Token, token);
            var buffer = new byte[1];
            try 
            {
                var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, mainTokenSource.Token);
                if (bytesRead > 0)
                {
                    return buffer[0];
                }
                // End of stream, with zero bytes read, is reported as a timeout.
                throw new TimeoutException();
            }
            catch (OperationCanceledException) 
            {
                // Tells the local timeout apart from the caller's cancellation, which is rethrown
                // as is.
                if (timeoutTokenSource.IsCancellationRequested) 
                {
                    throw new TimeoutException();
                } 
                    throw;
            }
        }

    }
}
