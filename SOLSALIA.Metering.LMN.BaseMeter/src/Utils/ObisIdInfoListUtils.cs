/*
 * Packs up to ten OBIS register ids into a fixed 71-byte block and reads them back. Serialize
 * writes ten 7-byte slots, each a 6-byte id plus a COSEM class code from
 * BaseMeterDevice.SupportedRegisters, fills unused slots with zeros and appends the id count.
 * Deserialize rebuilds the id list from such a block and trims it to the stored count.
 */
namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    using System.Collections.Generic;
    using System.IO;
    using SOLSALIA.Metering.LMN.BaseMeter;
    using SOLSALIA.Metering.Obis;

    public static class ObisIdInfoListUtils
    {
        /// <summary>
        /// Sets both the slot count written and the exact length Deserialize accepts, here 7 * 10 +
        /// 1 = 71 bytes.
        /// </summary>
        public static int RegisterCount = 10;

        public static byte[] Serialize(IList<ObisId> ids)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);

            for (int count = 0; count < RegisterCount; count++)
            {
                /*
                 * 6 byte register id
                 * 1 byte cosem class
                 */
                if (count < ids.Count)
                {
                    writer.Write(ids[count].ToArray());
                    // Data maps to 0, Register to 1, IecTwistedPairLocal_SetupObject to 2 and
                    // every other class to 3.
                    switch (BaseMeterDevice.SupportedRegisters[ids[count]].CosemClass)
                    {
                        case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Data:
                            writer.Write((byte)0);
                            break;

                        case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.Register:
                            writer.Write((byte)1);
                            break;

                        case SOLSALIA.Metering.Sml.ComplexTypes.CosemClassId.IecTwistedPairLocal_SetupObject:
                            writer.Write((byte)2);
                            break;

                        default:
                            writer.Write((byte)3);
                            break;
                    }
                }
                else
                {
                    writer.Write(new byte[6]);
                    writer.Write((byte)0);
                }
            }

            // number of ids
            // 1 byte
            writer.Write((byte)ids.Count);
            return stream.ToArray();
        }

        public static List<ObisId> Deserialize(byte[] data)
        {
            // Null or any other length returns an empty list instead of throwing.
            if ((data == null) || (data.Length != (7 * RegisterCount) + 1))
            {
                return new List<ObisId>();
            }

            var list = new List<ObisId>();
            var reader = new BinaryReader(new MemoryStream(data));

            for (int count = 0; count < RegisterCount; count++)
            {
                list.Add(new ObisId(reader.ReadBytes(6)));
                // The class byte is skipped, so a round trip returns the ids only.
                reader.ReadByte();
            }

            byte ids = reader.ReadByte();

            // remove all but
            if (ids < RegisterCount)
            {
                // A count byte of 4 gives RemoveRange(4, 6), dropping the six zero-filled slots; a
                // count of 10 or more keeps all ten.
                list.RemoveRange(ids, RegisterCount - ids);
            }

            return list;
        }
    }
}
