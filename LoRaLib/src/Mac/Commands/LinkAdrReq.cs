/*
 * Reads and writes the fields of a five-byte link ADR request in place inside the Buffer inherited
 * from MacCommand. Byte 1 packs the data rate and transmit power, bytes 2 and 3 hold a
 * little-endian channel mask, and byte 4 packs the mask control and the NbTrans count. Each Get
 * method decodes its field by shifting and masking. Each Set method clears only its own bits
 * before ORing the new ones in, so the setters can run in any order without disturbing
 * neighbouring fields.
 */
using Newtonsoft.Json;

namespace LoRaLib.Mac.Commands
{
    public class LinkAdrReq : MacCommand
    {
        /// <summary>
        /// The buffer is sized before Cid is set, because Cid writes into Buffer[0] of whatever
        /// array is current.
        /// </summary>
        public LinkAdrReq()
        {
            Buffer = new byte[5];
            Cid = MacCommandId.LinkAdr;
        }

        public LinkAdrReq(System.Collections.Generic.IEnumerable<byte> buffer) : base(buffer)
        {
        }

        [JsonIgnore]
        public byte DatarateAndTxpPowerRaw
        {
            get { return Buffer[1]; }
            set { Buffer[1] = value; }
        }

        public DataRate GetRxDataRate()
        {
            // The upper nibble is the data rate, so a raw value of 0x53 gives Dr5.
            var tmp = DatarateAndTxpPowerRaw >> 4;
            return (DataRate) tmp;
        }

        public DataRate DataRate => GetRxDataRate();

        public void SetRxDataRate(DataRate dr)
        {
            var tmp = ((byte) dr) << 4;
            // Clearing only the upper nibble keeps the power bits, so 0x53 set to Dr2 becomes
            // 0x23.
            DatarateAndTxpPowerRaw &= 0x0F;
            DatarateAndTxpPowerRaw |= (byte) tmp;
        }

        public byte GetTxPower()
        {
            return (byte) (DatarateAndTxpPowerRaw & 0x0F);
        }

        public byte TxPower => GetTxPower();

        public void SetTxPower(byte power)
        {
            var p = (byte) (power & 0x0F);
            DatarateAndTxpPowerRaw &= 0xF0;
            DatarateAndTxpPowerRaw |= p;
        }

        [JsonIgnore]
        public ushort ChMaskRaw
        {
            get
            {
                // The low byte comes first: Buffer[2] 0x07 and Buffer[3] 0x01 give 0x0107.
                ushort b12 = Buffer[2];
                b12 |= (ushort) (Buffer[3] << 8);
                return b12;
            }
            set
            {
                Buffer[2] = (byte) (value & 0xFF);
                Buffer[3] = (byte) ((value >> 8) & 0xFF);
            }
        }

        public ChMask GetChannelMask()
        {
            return (ChMask) ChMaskRaw;
        }

        public ChMask ChannelMask => GetChannelMask();

        public void SetChannelMask(ChMask ch)
        {
            ChMaskRaw = 0;
            ChMaskRaw = (ushort) ch;
        }

        [JsonIgnore]
        public byte RedundancyRaw
        {
            get { return Buffer[4]; }
            set { Buffer[4] = value; }
        }

        public ChMaskCntl GetChMaskCntl()
        {
            // Only bits 4 to 6 are read; bit 7 is left out, so 0xE1 still reads as 6.
            var tmp = RedundancyRaw & 0x70;
            var res = (byte) (tmp >> 4);
            return (ChMaskCntl) res;
        }

        public ChMaskCntl ChMaskCntl => GetChMaskCntl();

        public void SetChMaskCntl(ChMaskCntl chMaskCntl)
        {
            var tmp = (byte) chMaskCntl;
            var tmp2 = (byte) (tmp << 4);
            // The mask 0x8F keeps bit 7 and the low nibble that holds NbTrans.
            RedundancyRaw &= 0x8F;
            RedundancyRaw |= tmp2;
        }

        public byte GetNbTrans()
        {
            return (byte) (RedundancyRaw & 0x0F);
        }

        public byte NbTrans => GetNbTrans();

        public void SetNbTrans(byte value)
        {
            var tmp = (byte) (value & 0x0F);
            RedundancyRaw &= 0xF0;
            RedundancyRaw |= tmp;
        }
    }
}
