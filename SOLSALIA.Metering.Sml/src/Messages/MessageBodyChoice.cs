/*
 * Tags each SML message body with a 32-bit value. The high byte pairs a request with its response,
 * and the low byte is 0x00 for requests and 0x01 for responses, as in OpenRequest 0x0100 and
 * OpenResponse 0x0101.
 */
namespace SOLSALIA.Metering.Sml.Messages {

	public enum MessageBodyChoice : uint {
		None = 0x0,
		OpenRequest = 0x0100,
		OpenResponse = 0x0101,
		CloseRequest = 0x0200,
		CloseResponse = 0x0201,
		GetProfilePackRequest = 0x0300,
		GetProfilePackResponse = 0x0301,
		GetProfileListRequest = 0x0400,
		GetProfileListResponse = 0x0401,
		GetProcParameterRequest = 0x0500,
		GetProcParameterResponse = 0x0501,
		/// <summary>
		/// This request has no matching 0x0601 response member in the enumeration.
		/// </summary>
		SetProcParameterRequest = 0x0600,
		GetListRequest = 0x0700,
		GetListResponse = 0x0701,
		GetCosemRequest = 0x0800,
		GetCosemResponse = 0x0801,
		SetCosemRequest = 0x0900,
		SetCosemResponse = 0x0901,
		ActionCosemRequest = 0x0A00,
		ActionCosemResponse = 0x0A01,
		AttentionResponse = 0xFF01
	}
}
