/*
 * Holds a frame header's device address, control byte, counter and option bytes, and exposes bit
 * fields of the two packed values as properties. The four flags map to bits 7 to 4 of FCtrl and
 * FOptsLen to its low nibble. NwkId and NwkAddr split DeviceAddress into its top byte and low 24
 * bits.
 */
using System;

namespace LoRaLib.Mac
{
    public class FrameHeader
    {
        public uint DeviceAddress;
        public byte FCtrl;
        public ushort FCnt;
        public byte[] FOpts;

        public bool FCtrlAdr
        {
            get => FCtrl.IsBitSet(7);
            set => FCtrl = FCtrl.SetOrUnsetBit(value, 7);
        }

        public bool FCtrlAdrAckReq
        {
            get => FCtrl.IsBitSet(6);
            set => FCtrl = FCtrl.SetOrUnsetBit(value, 6);
        }

        public bool FCtrlAck
        {
            get => FCtrl.IsBitSet(5);
            set => FCtrl = FCtrl.SetOrUnsetBit(value, 5);
        }

        public bool FPending
        {
            get => FCtrl.IsBitSet(4);
            set => FCtrl = FCtrl.SetOrUnsetBit(value, 4);
        }

        public uint FOptsLen
        {
            get => this.FCtrl & 0xFu;
            set
            {
                // Only 0 to 15 fit the nibble, and the four flag bits are kept, e.g. FCtrl 0xA3
                // with value 5 becomes 0xA0 then 0xA5.
                if (value > 0xF) throw new ArgumentOutOfRangeException();

                this.FCtrl = (byte)(this.FCtrl & 0xF0);
                this.FCtrl = (byte)(this.FCtrl | value);
            }
        }

        public uint NwkAddr
        {
            get => this.DeviceAddress & 0x00FFFFFF;
            set
            {
                // Callers must pass a value below 0x1000000, because it is ORed in without masking
                // and higher bits would land in the NwkId byte.
                this.DeviceAddress = (uint)(this.DeviceAddress & 0xFF000000);
                this.DeviceAddress = (uint)(this.DeviceAddress | value);
            }
        }

        public byte NwkId
        {
            get => (byte)((uint)(this.DeviceAddress & 0xFF000000) >> 24);
            set
            {
                // The top byte is cleared and the value shifted into it, e.g. NwkId 0x26 on
                // 0x00ABCDEF gives 0x26ABCDEF.
                this.DeviceAddress = (uint)(this.DeviceAddress & 0x00FFFFFF);
                this.DeviceAddress = (uint)(this.DeviceAddress | (uint)value << 24);
            }
        }
    }
}
