/*
 * Reads and writes the SML profile-pack response as an eight-element sequence. Write emits the
 * fields in exactly the order Read consumes them, so the two must change together. Header and
 * period entries go through the generic list helpers, which call each entry's own Read or Write.
 */
using System.Collections.Generic;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using SOLSALIA.Metering.Sml.Util;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetProfilePackResponse : ISmlType
    {
        public byte[] ServerId { get; set; }
        public Time ActTime { get; set; }
        public uint RegPeriod { get; set; }
        public List<ObisId> TreePath { get; set; }
        public List<ProfObjHeaderEntry> HeaderList { get; set; }
        public List<ProfObjPeriodEntry> PeriodList { get; set; }
        public byte[] RawData { get; set; }
        public byte[] Signature { get; set; }

        #region ISmlType

        public void Read(SmlTypeReader reader)
        {
            int listLen = reader.ReadSequenceLength();
            if (listLen != 8)
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProfilePack.Res");
            // ServerId, RawData and Signature read as null when sent as void, unlike the attention
            // response's server id.
            ServerId = reader.ReadOctetstring();
            ActTime = reader.ReadTime();
            RegPeriod = reader.ReadUInt32();
            // An empty or void list reads as null, not as an empty list, so TreePath, HeaderList
            // and PeriodList may each be null after Read.
            TreePath = reader.ReadObisIdList();
            HeaderList = reader.ReadList<ProfObjHeaderEntry>();
            PeriodList = reader.ReadList<ProfObjPeriodEntry>();
            RawData = reader.ReadOctetstring();
            Signature = reader.ReadOctetstring();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(8);
            writer.WriteOctetstring(ServerId);
            writer.WriteTime(ActTime);
            writer.WriteUInt32(RegPeriod);
            writer.WriteObisIdList(TreePath);
            writer.WriteList<ProfObjHeaderEntry>(HeaderList);
            writer.WriteList<ProfObjPeriodEntry>(PeriodList);
            writer.WriteOctetstring(RawData);
            writer.WriteOctetstring(Signature);
        }
        #endregion
    }
}
