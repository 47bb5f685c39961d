/*
 * Decodes a version-0 status frame into text register values. In DataRaw, byte 0 is a packed state
 * byte, byte 1 holds status flags, bytes 2 to 5 a firmware ID, and bytes 6 to 9 the uptime in
 * milliseconds. Bytes 10 to 13 hold device time in Unix seconds, bytes 14 to 21 details of the
 * last received downlink, and byte 22 the count of connected devices. Each raw-data property
 * recomputes from DataRaw on every access. MeterId is the EUI given to the constructor, and Time
 * is the current UTC time when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoRaLib;
using LoRaLib.Phy;
using Serilog;
using Serilog.Core;

namespace SolsaliaFrameParser
{
    public  class SolsaliaStatus: SolsaliaResultVersion0
    {
        public enum SessionInfoEnum {
            ABP,
            Joined,
            JoinedLinkCheckFailed,
            JoinedLinkPeriodicRejoin,
            JoinedSessionResumed,
            JoinedSessionResumedJoinFailed
        }

        public enum StatusWordEnum
        {
            None     = 0b0000_0000,
            RtcError = 0b0000_0001,
            MemError = 0b0000_0010,
            FlashError = 0b0000_0100
        }
        public enum ResetReasonEnum 
        {
            GeneralReset = 0,
            BackupReset,
            WdtReset,
            SoftReset,
            UserReset,
            SlclkReset = 7
        }
        public enum NodeTypeEnum
        {
            TypeLoRaMod = 0,
            TypePlugIn
        }

        private string devEui;
        /// <summary>
        /// Views the 8 downlink bytes: a 4-byte timestamp, a 2-byte RSSI, a signed SNR byte, then a
        /// message-type byte.
        /// </summary>
        public class DownlinkPacketInfoData
        {           
            private byte[] DataRaw { get; set; }
            public DownlinkPacketInfoData(byte[] data)
            {
                this.DataRaw = data;
            }

            public uint TimeStamp => DataRaw.ConvertToUint(4);


            public int Rssi {
                get 
                {
                    int retVal = DataRaw.Skip(4).Take(2).ToArray().ConvertToUshort();
                    // Turns the unsigned 16-bit reading into a signed one, so 0xFFB5 (65461)
                    // becomes -75.
                    if (retVal>0x8000)
                    {
                        retVal -= 0x1_0000;
                    }
                    return retVal;
                }
            }
            /// <summary>
            /// Read as signed, so 0xF6 gives -10.
            /// </summary>
            public int Snr => (sbyte)DataRaw[6];

            byte MessageTypeAndAck => DataRaw[7];
            /// <summary>
            /// Bits 2-0 give the message type, and bit 3 gives the acknowledgement flag.
            /// </summary>
            public MessageType MessageType => (MessageType)(MessageTypeAndAck & 0x07);
            public bool IsAck => (MessageTypeAndAck & 0x8) == 0x8;
        }


        private class StateByte
        {
            private byte Raw { get; set; }

            public StateByte(byte raw)
            {
                Raw = raw;
            }

            /// <summary>
            /// Session info sits in bits 2-0, node type in bits 4-3 and reset reason in bits 7-5.
            /// Reset codes 5 and 6 have no enum name, so they print as numbers.
            /// </summary>
            public SessionInfoEnum SessionInfo => (SessionInfoEnum)(Raw & (byte)Mask.b2_0);
            public NodeTypeEnum NodeType => (NodeTypeEnum)((Raw & (byte)Mask.b4_3) >> 3);
            public ResetReasonEnum ResetReason => (ResetReasonEnum) ((Raw & (byte)Mask.b7_5) >> 5);
        }

        public override Medium Medium => Medium.Status;
        public override string MeterId => this.devEui;
        public override DateTime Time => DateTime.UtcNow;

        public SolsaliaStatus() { }

        public SolsaliaStatus(Logger log, byte[] data, string devEui) : base(log, data)
        {
            this.devEui = devEui;
        }

        public override List<RegisterValue> GetRegisterValues()
        {
            var retValue = new List<RegisterValue>();
            retValue.Add(new RegisterValue("NodeType", this.NodeType.ToString()));
            // The firmware ID is shown in hex, so 6699 prints as 0x1A2B.
            retValue.Add(new RegisterValue("FirmwareId", $"0x{this.FirmwareId:X}"));
            // Uptime is shown as a TimeSpan plus the raw count, so 90061000 ms prints as
            // 1.01:01:01 (90061000).
            retValue.Add(new RegisterValue("UpTime", TimeSpan.FromMilliseconds(this.UpTimeMs).ToString()+ $" ({this.UpTimeMs})"));
            retValue.Add(new RegisterValue("DeviceTime", this.DeviceTime.ToString()));
            retValue.Add(new RegisterValue("ResetReason", this.ResetReason.ToString() + ", Uptime: " + TimeSpan.FromMilliseconds(this.UpTimeMs).ToString() + $" ({this.UpTimeMs})"));
            retValue.Add(new RegisterValue("NumberOfConnectedDevices", this.NumberOfConnectedDevices.ToString()));
            retValue.Add(new RegisterValue("SessionType", this.SessionInfo.ToString()));
            retValue.Add(new RegisterValue("LastPacketTimeStamp", this.LastReceivedPacket.TimeStamp.ToString()));
            retValue.Add(new RegisterValue("LastPacketRssi", this.LastReceivedPacket.Rssi.ToString()));
            retValue.Add(new RegisterValue("LastPacketSnr", this.LastReceivedPacket.Snr.ToString()));
            retValue.Add(new RegisterValue("Status", this.Status.ToString()));
            return retValue;
        }

        #region raw data
        StateByte State => new StateByte(DataRaw[0]);
        public SessionInfoEnum SessionInfo => State.SessionInfo;
        public NodeTypeEnum NodeType => State.NodeType;
        public ResetReasonEnum ResetReason => State.ResetReason;
        public StatusWordEnum Status => (StatusWordEnum) DataRaw[1];
        public uint FirmwareId => DataRaw.Skip(2).ToArray().ConvertToUint(4);

        public uint UpTimeMs => DataRaw.Skip(6).ToArray().ConvertToUint(4);

        public uint TimeUtcRaw => DataRaw.Skip(10).ToArray().ConvertToUint(4);
        public DateTime DeviceTime => ((long)this.TimeUtcRaw).FromUnixSecondTimestamp();

        public DownlinkPacketInfoData LastReceivedPacket => new DownlinkPacketInfoData(DataRaw.Skip(14).Take(8).ToArray());
        /// <summary>
        /// DataRaw must hold at least 23 bytes, or this indexing throws; GetRegisterValues reads
        /// this value too.
        /// </summary>
        public byte NumberOfConnectedDevices => DataRaw.Skip(22).ToArray()[0];
        #endregion
    }
}
