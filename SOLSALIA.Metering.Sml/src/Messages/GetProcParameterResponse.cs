/*
 * Maps a three-field SML_GetProcParameter.Res message made of a server id, a tree path and a Tree.
 * The path is kept as raw byte arrays and is parsed into ObisId values only when TreePath is read.
 */
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;
using System.Collections.Generic;
using System.Linq;

namespace SOLSALIA.Metering.Sml.Messages
{
    public class GetProcParameterResponse : ISmlType
    {
        public byte[] ServerId { get; set; }

        public List<ObisId> TreePath
        {
            // Only the first six bytes of each entry are parsed, and each call builds a new list.
            get => treePath.Select(e => ObisId.Parse(e.Take(6).ToArray())).ToList();
            set => treePath = value.Select(e => e.ToArray()).ToList();
        }
        /// <summary>
        /// Hands out the stored list itself; setting it to null makes a later TreePath get throw,
        /// because Select rejects a null source.
        /// </summary>
        public List<byte[]> TreePathAsBytes
        {
            get => treePath;
            set => treePath = value;
        }
        public Tree Tree { get; set; }
        /// <summary>
        /// Initialized empty so TreePath can be read before Read or a setter runs.
        /// </summary>
        private List<byte[]> treePath = new List<byte[]>();

        public void Read(SmlTypeReader reader)
        {
            if (reader.ReadSequenceLength() != 3)
            {
                throw new UnexpectedSmlType("Invalid sequence length: expected SML_GetProcParameter.Res");
            }

            ServerId = reader.ReadOctetstring(false);
            treePath = reader.ReadByteArrayList();
            Tree = reader.ReadTree();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(3);
            writer.WriteOctetstring(ServerId);
            writer.WriteByteArrayList(treePath);
            writer.WriteTree(Tree);
        }
    }
}
