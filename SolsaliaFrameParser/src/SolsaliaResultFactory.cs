/*
 * Picks a result type for one raw frame by inspecting its first byte. Parse tries three types in
 * order: a version-1 SolsaliaResult, then a version-0 status frame, then a version-0 meter reading
 * frame. It returns null when none applies, for example for versions 2 and 3. Each property
 * constructs a new object on every read, so the instance Parse returns comes from a second read of
 * the winning property. The data must be non-null and non-empty, because every check indexes its
 * first byte.
 */
using LoRaLib;
using Serilog;
using Serilog.Core;

namespace SolsaliaFrameParser
{
    public class SolsaliaResultFactory
    {
        private readonly byte[] data;
        private readonly string devEui;

        private Logger Log { get; set; }

        public SolsaliaResultFactory() { }

        public SolsaliaResultFactory(Serilog.Core.Logger log, byte[] data, string devEui = "")
        {
            this.Log = log;
            this.data = data;
            this.devEui = devEui;
        }

        public SolsaliaResult SolsaliaResult
        {
            get
            {
                int version = SolsaliaResultBase.GetVersion(data);
                if (version != 1) return null;
                return new SolsaliaResult(Log, data);
            }
        }

        public SolsaliaStatus SolsaliaStatus
        {
            get
            {
                SolsaliaFrameType frameType = SolsaliaResultVersion0.GetFrameType(data);
                if (frameType != SolsaliaFrameType.FrameTypeStatusMessage) return null;
                // Only the status frame receives the device EUI, which becomes its MeterId.
                return new SolsaliaStatus(Log, data,devEui);
            }
        }

        public SolsaliaResult20 SolsaliaResult20
        {
            get
            {
                SolsaliaFrameType frameType = SolsaliaResultVersion0.GetFrameType(data);
                if (frameType != SolsaliaFrameType.FrameTypeMeterReadingMessage) return null;
                return new SolsaliaResult20(Log, data);
            }
        }

        public SolsaliaResultBase Parse()
        {
            if (this.SolsaliaResult != null)
            {
                return this.SolsaliaResult;
            }
            else if (this.SolsaliaStatus != null)
            {
                return this.SolsaliaStatus;
            }
            else if (this.SolsaliaResult20 != null)
            {
                return this.SolsaliaResult20;
            }
            else return null;
        }
    }
}
