/*
 * Maps a nine-field SML_GetProfileList.Res message that carries profile entries for one period.
 * Read validates the length and fills the fields in wire order, and Write emits them in the same
 * order. An indexer lets callers pick one PeriodEntry by its ObisId name once PeriodList has been
 * filled.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;
using System.Linq;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetProfileListResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public Time ActTime { get; set; }
        /// <summary>
        /// Read as an unsigned 32-bit value and written back the same way.
        /// </summary>
        public uint RegPeriod { get; set; }
        public List<ObisId> TreePath { get; set; }
        public Time ValTime { get; set; }
        /// <summary>
        /// Status is 64 bits wide on both read and write.
        /// </summary>
        public ulong Status { get; set; }
        public List<PeriodEntry> PeriodList { get; set; }
        public byte[] RawData { get; set; }
        public byte[] Signature { get; set; }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 9)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GerProfileList.Res");
            }

            ServerId = reader.ReadOctetstring(false);
            ActTime = reader.ReadTime();
            RegPeriod = reader.ReadUInt32();
            TreePath = reader.ReadObisIdList();
            ValTime = reader.ReadTime();
            Status = reader.ReadUInt64();
            // Entries are decoded by the reader's generic list routine, typed to PeriodEntry.
            PeriodList = reader.ReadList<PeriodEntry>();
            RawData = reader.ReadOctetstring(false);
            Signature = reader.ReadOctetstring(false);
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(9);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(ActTime);
            writer.WriteUInt32(RegPeriod);
            writer.WriteObisIdList(TreePath);
            writer.WriteTime(ValTime);
            writer.WriteUInt64(Status);
            writer.WriteList(PeriodList);
            writer.WriteOctetstring(RawData);
            writer.WriteOctetstring(Signature);
        }

        /// <summary>
        /// Returns the first period entry whose Name equals id under ObisId's == operator. It
        /// returns null when PeriodList is unset or nothing matches, so callers must check for
        /// null. If two entries share a name, only the earlier one is returned.
        /// </summary>
        public PeriodEntry this[ObisId id]
        {
            get
            {
                if (PeriodList == null)
                {
                    return null;
                }
                return PeriodList.FirstOrDefault(e => e.Name == id);
            }
        }
    }
}
