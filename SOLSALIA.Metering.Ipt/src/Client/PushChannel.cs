/*
 * Sends one stream to a named push target as a sequence of IP-T messages, using a small state
 * machine. The caller pulls outgoing messages with NextMessage and passes each server reply to the
 * matching On...Response handler, which moves the state on. NextMessage returns null while a reply
 * is awaited and after the channel has finished. The open response sets the block size, channel
 * number and data source id that every data block uses. The outcome reaches the caller through the
 * PushFinished delegate.
 */
using System;
using System.IO;
using SOLSALIA.Metering.Ipt.Common.Messages;

namespace SOLSALIA.Metering.Ipt.Client
{
    /// <summary>
    /// Gets true only from the close response, and only when no data response reported an error; it
    /// gets false on a rejected open or a call to OnFailure.
    /// </summary>
    public delegate void PushFinished(bool success);

    public class PushChannel
    {
        /// <summary>
        /// Taken from the open response's MaxPacketSize; every block except the last one is exactly
        /// this long.
        /// </summary>
        private ushort blockSize;
        /// <summary>
        /// Index of the next block to send, which is also the number of blocks already read from
        /// the stream.
        /// </summary>
        private int nextBlock;
        private uint channelNr;
        private uint dataSourceId;

        private enum PushState
        {
            SendChannelOpenRequest,
            WaitForChannelOpenResponse,
            SendPushData,
            SendChannelCloseRequest,
            WaitForChannelCloseResponse,
            Finish
        }

        /// <summary>
        /// Starts at SendChannelOpenRequest, because that is the enum's default value and the
        /// constructor never sets this field.
        /// </summary>
        private PushState currentState;

        private readonly Stream data;
        private readonly string targetName;
        private readonly PushFinished pushFinishedDelegate;
        /// <summary>
        /// Set by an unsuccessful data response, so that the later close response reports failure.
        /// </summary>
        private bool failed;

        private byte[] blockData = null;

        public PushChannel(string targetName, Stream data, PushFinished pushFinishedDelegate)
        {
            this.data = data;
            this.targetName = targetName;

            this.pushFinishedDelegate = pushFinishedDelegate;
        }

        public IptMessage NextMessage()
        {
            // While the state is SendPushData, each call returns a new data block without waiting
            // for the previous block's response.
            switch (currentState)
            {
                case PushState.WaitForChannelOpenResponse:
                case PushState.WaitForChannelCloseResponse:
                    return null;
                case PushState.SendChannelOpenRequest:
                    currentState = PushState.WaitForChannelOpenResponse;
                    return new PushChannelOpenRequest(this.targetName, 60);
                case PushState.SendPushData:
                    return CreatePushDataTransferRequest();
                case PushState.SendChannelCloseRequest:
                    currentState = PushState.WaitForChannelCloseResponse;
                    return new PushChannelCloseRequest(this.channelNr);
                case PushState.Finish:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private IptMessage CreatePushDataTransferRequest()
        {
            // Example with Length 250 and blockSize 100: blocks 0 and 1 carry 100 bytes each, then
            // block 2 sees 300 >= 250, gets Fin and reads the remaining 250 - 200 = 50 bytes.
            bool lastBlock = (((nextBlock + 1) * this.blockSize) >= data.Length);
            PushDataTransferStatus status = 0;
            // A stream that fits in one block gets Syn and Fin together.
            if (this.nextBlock == 0)
            {
                status |= PushDataTransferStatus.Syn;
            }
            if (lastBlock)
            {
                status |= PushDataTransferStatus.Fin;
                int dataLen = ((int)this.data.Length) - (this.blockSize * this.nextBlock);
                // Reached when the previous block already ended the stream, or straight away for
                // an empty stream; no data block is sent and the close request is returned
                // instead.
                if (dataLen <= 0)
                {
                    currentState = PushState.SendChannelCloseRequest;
                    return NextMessage();
                }
                this.blockData = new byte[dataLen];
                this.data.Read(this.blockData, 0, dataLen);
            }
            else
            {
                this.blockData = new byte[this.blockSize];
                this.data.Read(this.blockData, 0, this.blockSize);
            }
            // The block number is cast to byte, so the number wraps to 0 after block 255.
            PushDataTransferRequest request = new PushDataTransferRequest(this.channelNr, (byte)this.nextBlock, this.blockData, status);
            request.DataSourceId = dataSourceId;
            this.nextBlock++;
            return request;
        }

        public bool OnPushChannelOpenResponse(PushChannelOpenResponse msg)
        {
            if(msg.Response != PushChannelOpenResponseTag.Success)
            {
                currentState = PushState.Finish;
                if (pushFinishedDelegate != null)
                {
                    pushFinishedDelegate(false);
                }
                return false;                
            }

            this.blockSize = msg.MaxPacketSize;
            this.blockData = new byte[this.blockSize];

            this.channelNr = msg.ChannelNumber;
            this.dataSourceId = msg.DataSourceId;
            
            this.currentState = PushState.SendPushData;
            return true;
        }

        public bool OnPushDataTransferResponse(PushDataTransferResponse msg)
        {
            if (msg.Response == PushDataTransferResponseTag.Success)
            {
                // Once every byte has been read, the next NextMessage call returns the close
                // request.
                if ((nextBlock * blockSize) >= this.data.Length)
                {
                    currentState = PushState.SendChannelCloseRequest;
                }
                return true;
            }
            // An error response also closes the channel and still returns true, just like success.
            failed = true;
            currentState = PushState.SendChannelCloseRequest;
            
            return true;
        }

        public bool OnPushChannelCloseResponse(PushChannelCloseResponse msg)
        {
            // The response code in msg is not checked; only the failed flag decides the reported
            // result.
            currentState = PushState.Finish;

            if (this.pushFinishedDelegate != null)
            {
                this.pushFinishedDelegate(!failed);
            }
            return false;
        }

        /// <summary>
        /// Reports failure without changing currentState.
        /// </summary>
        public void OnFailure()
        {
            if (this.pushFinishedDelegate != null)
            {
                this.pushFinishedDelegate(false);
            }
        }
    }
}
