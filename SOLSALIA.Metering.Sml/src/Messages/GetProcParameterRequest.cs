/*
 * Maps a five-field SML_GetProcParameter.Req message. The tree path is stored as raw byte arrays
 * in one private list and exposed two ways: as raw bytes, and as parsed ObisId values. Read and
 * Write use the raw list directly, so no parsing happens on the wire path.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;
using System.Linq;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetProcParameterRequest : ISmlType
    {
        public byte[] ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public byte[] Attribute { get; set; }
        /// <summary>
        /// Backing store shared by TreePath and TreePathAsBytes; it starts empty rather than null.
        /// </summary>
        private List<byte[]> treePath = new List<byte[]>();

        public List<ObisId> TreePath
        {
            // Each entry is cut to its first six bytes before parsing, so a longer entry loses its
            // tail; the getter builds a fresh list, so adding to it changes nothing stored.
            get => treePath.Select(e => ObisId.Parse(e.Take(6).ToArray())).ToList();
            set => treePath = value.Select(e => e.ToArray()).ToList();
        }
        /// <summary>
        /// Returns and replaces the backing list itself, so edits made through it are seen by
        /// TreePath and by Write.
        /// </summary>
        public List<byte[]> TreePathAsBytes
        {
            get => treePath;
            set => treePath = value;
        }

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 5)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProcParameter.Req");
            }

            ServerId = reader.ReadOctetstring(false);
            Username = reader.ReadString();
            Password = reader.ReadString();
            // Read replaces the whole list with the one the reader returns.
            treePath = reader.ReadByteArrayList();
            Attribute = reader.ReadOctetstring(false);
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(5);
            writer.WriteOctetstring(ServerId);
            writer.WriteString(Username);
            writer.WriteString(Password);
            writer.WriteByteArrayList(treePath);
            writer.WriteOctetstring(Attribute);
        }
    }
}
