/*
 * Base for MAC commands whose whole state is one byte array: byte 0 holds the command identifier,
 * and subclasses map later bytes to fields. Accessors index the array directly, so a buffer too
 * short for a field throws when that field is read or written.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace LoRaLib.Mac.Commands
{
    public abstract class MacCommand
    {
        protected MacCommand()
        {
            Buffer = new byte[1];
        }

        protected MacCommand(IEnumerable<byte> buffer)
        {
            Buffer = buffer.ToArray();
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public MacCommandId Cid
        {
            get { return (MacCommandId) Buffer[0]; }
            set { Buffer[0] = (byte) value; }
        }

        [JsonIgnore]
        public byte[] Buffer { get; set; }

        protected enum Mask : byte
        {
            b3_0 = 0x0F,
            b6_4 = 0x70,
            b7_4 = 0xF0
        }
    }
}
