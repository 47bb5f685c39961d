using System.Collections.Generic;
using System.IO;
using SOLSALIA.Metering.Ipt.Common.Messages;

namespace SOLSALIA.Metering.Ipt.Client
{
    public delegate void PushDataReceivedDelegate(string targetName, MemoryStream data);

    /// <summary>
    /// Reassembles pushed blocks per data source and hands each finished stream to the delegate.
    /// </summary>
    public class PushTarget
    {
        public uint ChannelNumber { get; set; }


        // as data are sent in blocks, each block may be from another data source
        // to reassemble the blocks, they are kept in a dict
        private readonly Dictionary<uint, MemoryStream> streams = new Dictionary<uint, MemoryStream>();
        private readonly string targetName;
        private readonly PushDataReceivedDelegate pushFinishedDelegate;

        public PushTarget(string targetName, PushDataReceivedDelegate pushFinishedDelegate)
        {
            this.targetName = targetName;
            this.pushFinishedDelegate = pushFinishedDelegate;
        }

        /// <summary>
        /// Always returns true. Blocks are appended in arrival order; a Fin block closes that
        /// source's stream.
        /// </summary>
        public bool OnPushDataTransferRequest(PushDataTransferRequest msg)
        {
            MemoryStream stream;
            
            // do we already have a stream with this data source id?
            // if not, we add it to our dict
            if(!streams.TryGetValue(msg.DataSourceId, out stream))
            {
                stream = new MemoryStream();
                streams.Add(msg.DataSourceId, stream);
            }

            // append block and check if last one was retrieved
            stream.Write(msg.DataBlock, 0, msg.DataBlock.Length);
            // Rewound before the callback so the receiver reads from byte 0; removed afterwards,
            // so the next block with this id starts a new stream. The stream is not disposed here.
            if ((msg.Status & PushDataTransferStatus.Fin) != 0)
            {
                // reset stream position to start
                stream.Position = 0;

                // notify that data were received
                pushFinishedDelegate(targetName, stream);
                
                // remove data to save memory
                streams.Remove(msg.DataSourceId);
            }
            return true;
        }
    }
}
