/*
 * Reads and writes the open request body as a seven-item SML sequence: codepage, client id,
 * requested file id, server id, username, password and an optional version, in the same order on
 * both paths.
 */
using SOLSALIA.Metering.Sml.Exceptions;
using SOLSALIA.Metering.Sml.Streams;

namespace SOLSALIA.Metering.Sml.Messages
{
	/// <summary>
	/// Represents an SML open request message
	/// </summary>
	public class OpenRequest : ISmlType
	{
		public string Codepage { get; set; }
		public byte[] ClientId { get; set; }
		public byte[] ReqFileId { get; set; }
		public byte[] ServerId { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public byte? Version { get; set; }

		public void Read(SmlTypeReader reader)
		{
			if (reader.ReadSequenceLength() != 7)
				throw new UnexpectedSmlType("Invalid sequence length: expected SML_Open.Req");

			Codepage = reader.ReadString();
			// ClientId and ReqFileId are read with true while ServerId uses false, so keep the
			// flag per field when editing.
			ClientId = reader.ReadOctetstring(true);
			ReqFileId = reader.ReadOctetstring(true);
			ServerId = reader.ReadOctetstring(false);
			Username = reader.ReadString();
			Password = reader.ReadString();
			// Version is null when the field is absent, and Write passes the nullable back as it
			// is.
			Version = reader.ReadOptionalUInt8();
		}

		public void Write(SmlTypeWriter writer)
		{
			writer.WriteSequenceLength(7);
			writer.WriteString(Codepage);
			writer.WriteOctetstring(ClientId);
			writer.WriteOctetstring(ReqFileId);
			writer.WriteOctetstring(ServerId);	//Note the ServerId is optional but we need it to be able to construct a response
			writer.WriteString(Username);
			writer.WriteString(Password);
			writer.WriteUInt8(Version);
		}
	}
}
