/*
 * Frames one SML message around a body object. Read consumes a six-item sequence: transaction id,
 * group number, abort flag, a two-item choice of tag and body, a CRC and an end marker, and it
 * picks the body class from the tag. Write emits the same layout, deriving the tag from the body's
 * runtime class and computing the CRC over the bytes it has written. The Type property drives the
 * rest: the alias properties, HasServerId, HasUserAndPassword and the Username, Password and
 * ServerId accessors all switch on it to reach the matching body. Body is the only stored body
 * state, and every alias reads and writes it.
 */
using System;
using SOLSALIA.Metering.Sml.Streams;
using SOLSALIA.Metering.Sml.Exceptions;
using System.IO;

namespace SOLSALIA.Metering.Sml.Messages
{
	public class Message
	{
		public byte[] TransactionId { get; set; }
		public byte GroupNo { get; set; }
		/// <summary>
		/// Cast from the raw byte, so a value the enum does not name is kept as it is.
		/// </summary>
		public AbortOnError AbortOnError { get; set; }
		/// <summary>
		/// After Read it holds the checksum as received; after Write it holds the value computed
		/// over the written bytes.
		/// </summary>
		public UInt16 Crc16 { get; set; }

		/// <summary>
		/// Must be set before Write; it also decides Type and so every alias and accessor below.
		/// </summary>
		public ISmlType Body { get; set; }

		public MessageBodyChoice Type
		{
			get
			{
				// Maps the runtime class of Body to its choice tag by testing each class in turn;
				// a null Body or any unlisted class yields None, which Write would then send as
				// the tag.
				if (Body is OpenRequest)
					return MessageBodyChoice.OpenRequest;
				else if (Body is OpenResponse)
					return MessageBodyChoice.OpenResponse;
				else if (Body is AttentionResponse)
					return MessageBodyChoice.AttentionResponse;
				else if (Body is CloseResponse)
					return MessageBodyChoice.CloseResponse;
				else if (Body is CloseRequest)
					return MessageBodyChoice.CloseRequest;
				else if (Body is GetProcParameterRequest)
					return MessageBodyChoice.GetProcParameterRequest;
				else if (Body is GetProcParameterResponse)
					return MessageBodyChoice.GetProcParameterResponse;
				else if (Body is SetProcParameterRequest)
					return MessageBodyChoice.SetProcParameterRequest;
				else if (Body is GetListRequest)
					return MessageBodyChoice.GetListRequest;
				else if (Body is GetListResponse)
					return MessageBodyChoice.GetListResponse;
				else if (Body is GetProfileListRequest)
					return MessageBodyChoice.GetProfileListRequest;
				else if (Body is GetProfileListResponse)
					return MessageBodyChoice.GetProfileListResponse;
				else if (Body is GetProfilePackRequest)
					return MessageBodyChoice.GetProfilePackRequest;
				else if (Body is GetProfilePackResponse)
					return MessageBodyChoice.GetProfilePackResponse;
				else
					return MessageBodyChoice.None;
			}
		}

		#region Message body aliases

		/// <summary>
		/// Alias for Body (as OpenRequest)
		/// </summary>
		public OpenRequest OpenRequest
		{
			// Each alias getter yields null when Body holds another class, and each setter
			// replaces Body outright, so assigning OpenRequest also changes Type and discards the
			// earlier body.
			get { return Body as OpenRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as OpenResponse)
		/// </summary>
		public OpenResponse OpenResponse
		{
			get { return Body as OpenResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as CloseResponse)
		/// </summary>
		public CloseResponse CloseResponse
		{
			get { return Body as CloseResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as CloseRequest)
		/// </summary>
		public CloseRequest CloseRequest
		{
			get { return Body as CloseRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as AttentionResponse)
		/// </summary>
		public AttentionResponse AttentionResponse
		{
			get { return Body as AttentionResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProcParameterRequest)
		/// </summary>
		public GetProcParameterRequest GetProcParameterRequest
		{
			get { return Body as GetProcParameterRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProcParameterResponse)
		/// </summary>
		public GetProcParameterResponse GetProcParameterResponse
		{
			get { return Body as GetProcParameterResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as SetProcParameterRequest)
		/// </summary>
		public SetProcParameterRequest SetProcParameterRequest
		{
			get { return Body as SetProcParameterRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetListRequest)
		/// </summary>
		public GetListRequest GetListRequest
		{
			get { return Body as GetListRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetListResponse)
		/// </summary>
		public GetListResponse GetListResponse
		{
			get { return Body as GetListResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProfileListRequest)
		/// </summary>
		public GetProfileListRequest GetProfileListRequest
		{
			get { return Body as GetProfileListRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProfileListResponse)
		/// </summary>
		public GetProfileListResponse GetProfileListResponse
		{
			get { return Body as GetProfileListResponse; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProfilePackRequest)
		/// </summary>
		public GetProfilePackRequest GetProfilePackRequest
		{
			get { return Body as GetProfilePackRequest; }
			set { Body = value; }
		}

		/// <summary>
		/// Alias for Body (as GetProfilePackResponse)
		/// </summary>
		public GetProfilePackResponse GetProfilePackResponse
		{
			get { return Body as GetProfilePackResponse; }
			set { Body = value; }
		}
		#endregion

		public bool HasServerId
		{
			get
			{
				// Only the two close bodies report no server id, matching the null that ServerId
				// returns for them; None reports true even though ServerId then returns null.
				switch (Type)
				{
					case MessageBodyChoice.CloseRequest:
					case MessageBodyChoice.CloseResponse:
						return false;
					default:
						return true;
				}
			}
		}

		/// <summary>
		/// Determines whether this message contains a user and password pairing
		/// </summary>
		public bool HasUserAndPassword
		{
			get
			{
				// These six request types are the same ones whose credentials Username and
				// Password read and write below.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
					case MessageBodyChoice.GetProfilePackRequest:
					case MessageBodyChoice.GetProfileListRequest:
					case MessageBodyChoice.GetProcParameterRequest:
					case MessageBodyChoice.SetProcParameterRequest:
					case MessageBodyChoice.GetListRequest:
						return true;
					default:
						return false;
				}
			}
		}

		/// <summary>
		/// Gets or sets the password
		/// </summary>
		public string Password
		{
			get
			{
				// Any other body, including no body at all, reads as an empty string rather than
				// null.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.Password;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.Password;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.Password;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.Password;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.Password;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.Password;
					default:
						return String.Empty;
				}
			}
			set {
				// For other body types the assignment is dropped without error, so setting a
				// password while Body is an OpenResponse changes nothing.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.Password = value;
						break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.Password = value;
						break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.Password = value;
						break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.Password = value;
						break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.Password = value;
						break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.Password = value;
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the username
		/// </summary>
		public string Username
		{
			get
			{
				// Same six cases and the same empty-string fallback as Password.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.Username;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.Username;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.Username;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.Username;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.Username;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.Username;
					default:
						return String.Empty;
				}
			}
			set {
				// As with Password, other body types ignore the value.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.Username = value;
						break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.Username = value;
						break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.Username = value;
						break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.Username = value;
						break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.Username = value;
						break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.Username = value;
						break;
				}
			}
		}

		public byte[] ServerId
		{
			get
			{
				// CloseRequest, CloseResponse and None all give null; every other tag reads its
				// own body's ServerId.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						return OpenRequest.ServerId;
					case MessageBodyChoice.OpenResponse:
						return OpenResponse.ServerId;
					case MessageBodyChoice.CloseRequest:
						return null;
					case MessageBodyChoice.CloseResponse:
						return null;
					case MessageBodyChoice.GetProfilePackRequest:
						return GetProfilePackRequest.ServerId;
					case MessageBodyChoice.GetProfilePackResponse:
						return GetProfilePackResponse.ServerId;
					case MessageBodyChoice.GetProfileListRequest:
						return GetProfileListRequest.ServerId;
					case MessageBodyChoice.GetProfileListResponse:
						return GetProfileListResponse.ServerId;
					case MessageBodyChoice.GetProcParameterRequest:
						return GetProcParameterRequest.ServerId;
					case MessageBodyChoice.GetProcParameterResponse:
						return GetProcParameterResponse.ServerId;
					case MessageBodyChoice.SetProcParameterRequest:
						return SetProcParameterRequest.ServerId;
					case MessageBodyChoice.GetListRequest:
						return GetListRequest.ServerId;
					case MessageBodyChoice.GetListResponse:
						return GetListResponse.ServerId;
					case MessageBodyChoice.AttentionResponse:
						return AttentionResponse.ServerId;
					default:
						return null;
				}
			}
			set
			{
				// The close bodies and None have no case here, so a value set while Body is one of
				// them is discarded.
				switch (Type)
				{
					case MessageBodyChoice.OpenRequest:
						OpenRequest.ServerId = value;
						break;
					case MessageBodyChoice.OpenResponse:
						OpenResponse.ServerId = value;
						break;
					case MessageBodyChoice.GetProfilePackRequest:
						GetProfilePackRequest.ServerId = value;
						break;
					case MessageBodyChoice.GetProfilePackResponse:
						GetProfilePackResponse.ServerId = value;
						break;
					case MessageBodyChoice.GetProfileListRequest:
						GetProfileListRequest.ServerId = value;
						break;
					case MessageBodyChoice.GetProfileListResponse:
						GetProfileListResponse.ServerId = value;
						break;
					case MessageBodyChoice.GetProcParameterRequest:
						GetProcParameterRequest.ServerId = value;
						break;
					case MessageBodyChoice.GetProcParameterResponse:
						GetProcParameterResponse.ServerId = value;
						break;
					case MessageBodyChoice.SetProcParameterRequest:
						SetProcParameterRequest.ServerId = value;
						break;
					case MessageBodyChoice.GetListRequest:
						GetListRequest.ServerId = value;
						break;
					case MessageBodyChoice.GetListResponse:
						GetListResponse.ServerId = value;
						break;
					case MessageBodyChoice.AttentionResponse:
						AttentionResponse.ServerId = value;
						break;
				}
			}
		}

		#region Read
		public void Read(Stream stream)
		{
			// A new reader wraps the stream on each call, and one message is consumed per Read.
			SmlTypeReader reader = new SmlTypeReader(stream);

			// The outer message must be a six-item sequence: transaction id, group number, abort
			// flag, body choice, CRC and end marker, read in that order below.
			if (reader.ReadSequenceLength() != 6)
				throw new UnexpectedSmlType("Invalid sequence length: not a valid SML_Message.");

			TransactionId = reader.ReadOctetstring(false);
			GroupNo = reader.ReadUInt8();
			AbortOnError = (AbortOnError) reader.ReadUInt8();

			//It's a choice, so it expects a two-entry sequence
			if (reader.ReadSequenceLength() != 2)
				throw new UnexpectedSmlType("Invalid sequence length: message body choice invalid");

			// The tag is read as a 32-bit unsigned value and only chooses which empty body object
			// to create; the body then parses its own sequence.
			MessageBodyChoice type = (MessageBodyChoice) reader.ReadUInt32();
			// Each known tag assigns a fresh body before it is read, so any previous Body is
			// replaced even if the body read later throws.
			switch (type)
			{
				case MessageBodyChoice.OpenRequest:					Body = new OpenRequest(); break;
				case MessageBodyChoice.OpenResponse:				Body = new OpenResponse(); break;
				case MessageBodyChoice.CloseRequest:				Body = new CloseRequest(); break;
				case MessageBodyChoice.CloseResponse:				Body = new CloseResponse(); break;
				case MessageBodyChoice.GetProfilePackRequest:		Body = new GetProfilePackRequest(); break;
				case MessageBodyChoice.GetProfilePackResponse:		Body = new GetProfilePackResponse(); break;
				case MessageBodyChoice.GetProfileListRequest:		Body = new GetProfileListRequest(); break;
				case MessageBodyChoice.GetProfileListResponse:		Body = new GetProfileListResponse(); break;
				case MessageBodyChoice.GetProcParameterRequest:		Body = new GetProcParameterRequest(); break;
				case MessageBodyChoice.GetProcParameterResponse:	Body = new GetProcParameterResponse(); break;
				case MessageBodyChoice.SetProcParameterRequest:		Body = new SetProcParameterRequest(); break;
				case MessageBodyChoice.GetListRequest:				Body = new GetListRequest(); break;
				case MessageBodyChoice.GetListResponse:				Body = new GetListResponse(); break;
				case MessageBodyChoice.AttentionResponse:			Body = new AttentionResponse(); break;
				default:
					// An unknown tag stops the read, with the tag printed as at least four hex
					// digits, so 31 shows as 001F.
					throw new ArgumentOutOfRangeException(string.Format("Invalid MessageBodyChoice: {0}", ((UInt32) type).ToString("X4")));
			}

			//The body is already a decorated sequence thus it should not be wrapped
			Body.Read(reader);

			// The checksum is stored as read; Read computes none of its own to compare against it.
			Crc16 = reader.ReadUInt16();
			
			// The end marker is read only after the CRC, matching the order Write uses.
			reader.ReadEndOfMessage();
		}
		#endregion

		#region Write
		public void Write(Stream stream, bool optimizedTypeSize = true)
		{
			// Every byte written through the writer passes through this stream, which accumulates
			// the CRC that is collected once the body is done.
			CrcOutputStream outStream = new CrcOutputStream(stream);
			SmlTypeWriter writer;
			// False selects the long-form writer and true, the default, the short-form one; both
			// go through the same calls below, so the field order does not change.
			if (!optimizedTypeSize)
				writer = new SmlTypeWriterLong(outStream);
			else
				writer = new SmlTypeWriterShort(outStream);

			// This order mirrors Read exactly; reordering any write would break decoding by Read.
			writer.WriteSequenceLength(6);
			writer.WriteOctetstring(TransactionId);
			writer.WriteUInt8(GroupNo);
			writer.WriteUInt8((byte) AbortOnError);

			//It's a choice, so it names a two-entry sequence with first entry the choice type and the second the actual value
			//We can not use writer.WriteChoice because the body will already contain a wrapped sequence
			writer.WriteSequenceLength(2);
			// The tag comes from Type, so a body of an unlisted class is written with the None
			// tag.
			writer.WriteUInt32((uint) Type);

			//The body is already a decorated sequence thus it should not be wrapped
			Body.Write(writer);

			//When we're here, we've successfully written the message except for CRC, so calculate CRC and write it out
			Crc16 = outStream.CrcValue;
			// CrcValue is taken before these two bytes are written, so the checksum covers
			// everything from the sequence header through the body but not the CRC field or the
			// end marker; the result is also kept in Crc16.
			writer.WriteUInt16(Crc16, true);

			writer.WriteEndOfMessage();
		}
		#endregion

		public override string ToString()
		{
			// Shows only the body's choice name, for example OpenRequest, or None when no listed
			// body is set.
			return String.Format("{0}", Type);
		}
	}
}
