/*
 * Maps a nine-field SML_GetProfilePack.Req message whose fields, order and encodings match the
 * profile-list request. Read checks for nine elements and reads them in wire order, and Write
 * writes them back in that same order.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetProfilePackRequest : ISmlType
    {
        public byte[] ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable: an absent flag is read as null through ReadOptionalBoolean and handed back
        /// unchanged to WriteBoolen.
        /// </summary>
        public bool? WithRawData { get; set; }
        public Time BeginTime { get; set; }
        public Time EndTime { get; set; }
        public List<ObisId> TreePath { get; set; }
        public List<ObisId> ObjectList { get; set; }
        public Tree Details { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // Any count other than nine throws before a field is read.
            if (reader.ReadSequenceLength() != 9)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProfilePack.Req");
            }

            ServerId = reader.ReadOctetstring(false);
            Username = reader.ReadString();
            Password = reader.ReadString();
            // The optional boolean sits between the credentials and the two times; moving it in
            // only one of Read or Write would misalign every later field.
            WithRawData = reader.ReadOptionalBoolean();
            BeginTime = reader.ReadTime();
            EndTime = reader.ReadTime();
            TreePath = reader.ReadObisIdList();
            ObjectList = reader.ReadObisIdList();
            // Details is the last field and is decoded as a Tree.
            Details = reader.ReadTree();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(9);
            writer.WriteOctetstring(ServerId);
            writer.WriteString(Username);
            writer.WriteString(Password);
            writer.WriteBoolen(WithRawData);
            writer.WriteTime(BeginTime);
            writer.WriteTime(EndTime);
            writer.WriteObisIdList(TreePath);
            writer.WriteObisIdList(ObjectList);
            writer.WriteTree(Details);
        }
    }
}
