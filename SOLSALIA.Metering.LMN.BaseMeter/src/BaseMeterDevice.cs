/*
 * Represents one base meter on the local meter network. Reads, writes, connects and disconnects
 * become DeviceRequest objects raised through NewDeviceRequest. The subscriber carries them out
 * and sets FinshedEvent, while the caller awaits that event or its token. The loosely typed
 * results are then mapped to MeterValue, ResultCode or bool. InternalConnect and
 * InternalDisconnect open and close the HDLC link and pick the stream used by WriteAsync and
 * ReadAsync. The blocking wrappers take timeouts in seconds, where 0 means none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using SOLSALIA.Metering.LMN.HDLC;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	/// <summary>
	/// A base meter on the LMN. Its requests are queued through NewDeviceRequest and run on the LMN thread.
	/// </summary>
	public partial class BaseMeterDevice
	{
		/// <summary>
		/// Registers of these categories get the class ExtendedRegister in SupportedRegisters, and
		/// all others get Register.
		/// </summary>
		private const RegisterCategory ScaledCategories = RegisterCategory.BasicVariant | RegisterCategory.HistoricConsumption | RegisterCategory.RlmOption | RegisterCategory.GridOption;

		private const RegisterCategory WritableCategories = RegisterCategory.Parameter | RegisterCategory.ProductionParameter | RegisterCategory.DratevexDinRailBab;

		private static readonly ObisId[] StringRegisters =
		{
			RegisterIds.VendorId, RegisterIds.FirmwareVersion, RegisterIds.FirmwareVersionOpt1, RegisterIds.FirmwareVersionOpt2, RegisterIds.HardwareVersion,
			VendorSpecificRegisterIds.ManufacturerSerialNumber, VendorSpecificRegisterIds.ManufacturerSerialNumberPlugin,
			VendorSpecificRegisterIds.DinRailBabContractId, VendorSpecificRegisterIds.DinRailBabTransactionId,
		};

		/// <summary>
		/// Holds the HDLC stream for SML and Sym links and the TLS stream after a handshake; it is
		/// null after a failed handshake and before the first connect.
		/// </summary>
		private Stream dataStream;

		static BaseMeterDevice() {
			SupportedRegisters = new Dictionary<ObisId, RegisterInfo>();
			// Indexer assignment means a repeated id keeps its last entry instead of throwing.
			foreach (var register in AvailableRegisters.Registers) {
				SupportedRegisters[register.Id] = new RegisterInfo((register.Category & ScaledCategories) != 0 ? CosemClassId.ExtendedRegister : CosemClassId.Register) {
					Access = (register.Category & WritableCategories) != 0 ? RegisterAccess.ReadWrite : RegisterAccess.Read,
					IsString = StringRegisters.Contains(register.Id)
				};
			}
		}

		public BaseMeterDevice(DeviceInfo deviceInfo) {
			DeviceInfo = deviceInfo;
		}

		/// <summary>
		/// The registers that requests may name, with their COSEM class.
		/// </summary>
		public static IDictionary<ObisId, RegisterInfo> SupportedRegisters { get; }

		public event EventHandler<DeviceRequest> NewDeviceRequest;

		public DeviceInfo DeviceInfo { get; }

		public HdlcClientStream HdlcClientStream { get; set; }

		public bool Online { get; set; }

		public bool Connected { get; private set; }

		public string Ident => Encoding.ASCII.GetString(DeviceInfo.Ident);

		public byte Address => DeviceInfo.HdlcAddress;

		/// <summary>
		/// The SML server id: 0A, energy type, vendor, fabrication block and number of the ident ("1 DRX 00 12345678").
		/// </summary>
		public byte[] ServerId {
			get {
				// "1DRX0012345678" gives type 1, vendor DRX, block 0 and number 12345678. A
				// shorter or non-numeric ident throws.
				var ident = Ident;
				return new ServerId {
					Type = (byte)(ident[0] - '0'),
					VendorName = ident.Substring(1, 3),
					ProductionBlock = byte.Parse(ident.Substring(4, 2)),
					Number = int.Parse(ident.Substring(6))
				}.ToBytes();
			}
		}

		public async Task WriteAsync(byte[] smlFile, CancellationToken token) {
			await dataStream.WriteAsync(smlFile, 0, smlFile.Length, token);
		}

		/// <summary>
		/// Reads one whole SML file; null when the meter is not connected.
		/// </summary>
		public async Task<byte[]> ReadAsync(CancellationToken token) {
			if (!Connected) {
				return null;
			}

			var file = new MemoryStream();
			var buffer = new byte[1024];
			try {
				// Appends chunks until the received bytes end with the SML end sequence.
				while (!IsCompleteSmlFile(file)) {
					var count = tls != null ? await ReadTlsAsync(buffer, token) : await dataStream.ReadAsync(buffer, 0, buffer.Length, token);
					// A zero-byte read gives null, never a partial file.
					if (count <= 0) {
						return null;
					}
					file.Write(buffer, 0, count);
				}
			}
			catch (OperationCanceledException) {
				// Cancellation, by token or timeout, surfaces as a TimeoutException that names the
				// meter.
				throw new TimeoutException("No SML file received from " + Ident);
			}
			return file.ToArray();
		}

		public async Task<bool> InternalConnect(ConnectParams connectParams, CancellationToken token) {
			try {
				// Clears any TLS session and Sym flag left from the last connect before the link
				// is reopened.
				CloseSecured();
				await HdlcClientStream.OpenAsync(token);
				dataStream = HdlcClientStream;
				// Null params connect as plain SML, and both SML and Sym keep the HDLC stream for
				// data.
				switch (connectParams?.ConnectionType ?? ConnectParams.ConnectionTypes.ConnectionTypeSml) {
					case ConnectParams.ConnectionTypes.ConnectionTypeSsl:
						dataStream = await ConnectTls(connectParams, token);
						break;
					case ConnectParams.ConnectionTypes.ConnectionTypeSym:
						symConnected = true;
						break;
				}
				// Only a failed handshake leaves dataStream null; errors while opening jump to the
				// catch.
				Connected = dataStream != null;
			}
			catch (Exception) {
				Connected = false;
			}
			return Connected;
		}

		public async Task InternalDisconnect() {
			// Dropped first, so a ReadAsync that starts from here on returns null.
			Connected = false;
			CloseSecured();
			try {
				await HdlcClientStream.CloseAsync(CancellationToken.None);
			}
			catch (Exception) {
				// the link is gone already
			}
		}

		public bool ConnectSml(int timeout = 0) {
			return Connect(new ConnectParams { ConnectionType = ConnectParams.ConnectionTypes.ConnectionTypeSml }, TokenFor(timeout)).GetAwaiter().GetResult();
		}

		public Task<bool> ConnectSmlAsync() {
			return Connect(new ConnectParams { ConnectionType = ConnectParams.ConnectionTypes.ConnectionTypeSml }, CancellationToken.None);
		}

		public void Disconnect(int timeout = 0) {
			Run(DeviceRequestType.Disconnect, TokenFor(timeout), new DeviceRequestValue()).GetAwaiter().GetResult();
		}

		public MeterValue ReadRegister(ObisId id, int timeout = 0) {
			return ReadRegisters(new[] { id }, timeout)[0];
		}

		public MeterValue[] ReadRegisters(ObisId[] ids, int timeout = 0) {
			return ReadRegistersAsync(TokenFor(timeout), ids).GetAwaiter().GetResult();
		}

		public object[] ReadRegistersRaw(params ObisId[] ids) {
			return ReadRegistersRaw(CancellationToken.None, ids);
		}

		public object[] ReadRegistersRaw(CancellationToken ct, params ObisId[] ids) {
			return ReadRegistersRawAsync(ct, ids).GetAwaiter().GetResult();
		}

		public async Task<object[]> ReadRegistersRawAsync(CancellationToken ct, params ObisId[] ids) {
			var values = await ReadRegistersAsync(ct, ids);
			// A cancelled token gives null for the whole array, even if some values arrived.
			if (ct.IsCancellationRequested) {
				return null;
			}
			// Values whose result is not Ok become null, so the array keeps one slot per id in
			// order.
			return values.Select(v => v.ResultCode == ResultCode.Ok ? v.GetValue() : null).ToArray();
		}

		public ResultCode WriteRegister(MeterValue value, int timeout = 0) {
			return WriteRegisterAsync(value.RegisterId, value.GetValue(), TokenFor(timeout)).GetAwaiter().GetResult();
		}

		public ResultCode WriteRegisterRaw(ObisId id, object value) {
			return WriteRegisterRaw(id, value, CancellationToken.None);
		}

		public ResultCode WriteRegisterRaw(ObisId id, object value, CancellationToken ct) {
			return WriteRegisterRawAsync(id, value, ct).GetAwaiter().GetResult();
		}

		public Task<ResultCode> WriteRegisterRawAsync(ObisId id, object value, CancellationToken ct) {
			return WriteRegisterAsync(id, value, ct);
		}

		public async Task<MeterValue> ReadRegisterAsync(ObisId id) {
			return (await ReadRegistersAsync(CancellationToken.None, id))[0];
		}

		public async Task<ResultCode> WriteRegisterAsync(ObisId id, object value) {
			return await WriteRegisterAsync(id, value, CancellationToken.None);
		}

		private async Task<ResultCode> WriteRegisterAsync(ObisId id, object value, CancellationToken token) {
			var request = await Run(DeviceRequestType.Write, token, new DeviceRequestValue { Register = id, Value = value });
			var result = request.Values[0].Value;
			if (result is ResultCode) {
				return (ResultCode)result;
			}
			// A value that is not a ResultCode counts as Error, and no value at all as Unknown.
			return result == null ? ResultCode.Unknown : ResultCode.Error;
		}

		private async Task<MeterValue[]> ReadRegistersAsync(CancellationToken token, params ObisId[] ids) {
			var request = await Run(DeviceRequestType.Read, token, ids.Select(id => new DeviceRequestValue { Register = id }).ToArray());
			return request.Values.Select(v => ToMeterValue(v.Value, v.Register)).ToArray();
		}

		private static MeterValue ToMeterValue(object value, ObisId id) {
			if (value is MeterValue) {
				return (MeterValue)value;
			}
			if (value is ResultCode) {
				return new MeterValue((ResultCode)value, id);
			}
			// No value becomes UnsupportedRegister, and any other unexpected type becomes Error.
			return new MeterValue(value == null ? ResultCode.UnsupportedRegister : ResultCode.Error, id);
		}

		private async Task<bool> Connect(ConnectParams connectParams, CancellationToken token) {
			var request = await Run(DeviceRequestType.Connect, token, new DeviceRequestValue { Value = connectParams });
			// Any result other than a bool, including the Error set on timeout, counts as a failed
			// connect.
			return request.Values[0].Value as bool? ?? false;
		}

		private static CancellationToken TokenFor(int timeoutSeconds) {
			// A timeout of 0 or less gives a token that never fires.
			return timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)).Token : CancellationToken.None;
		}

		/// <summary>
		/// Queues a request on the LMN thread and waits until it is finished or its token is cancelled;
		/// then the values that it did not get are errors.
		/// </summary>
		private async Task<DeviceRequest> Run(DeviceRequest request) {
			var handler = NewDeviceRequest;
			// With no subscriber nothing runs: the request returns at once with the exception set
			// and every value set to Error, without throwing.
			if (handler == null) {
				request.Exception = new InvalidOperationException(Ident + " is offline");
				request.Values.ForEach(v => v.Value = ResultCode.Error);
				return request;
			}
			handler(this, request);
			var finished = request.FinshedEvent.WaitAsync();
			// The infinite delay ends only through the token, so with CancellationToken.None this
			// waits until the request finishes. WhenAny does not throw on the cancelled delay.
			await Task.WhenAny(finished, Task.Delay(Timeout.Infinite, request.CancellationToken));
			if (!finished.IsCompleted) {
				request.Exception = new TimeoutException(request.Type + " request timed out");
				// Values already filled are kept; only the missing ones become Error.
				request.Values.ForEach(v => v.Value ??= ResultCode.Error);
			}
			return request;
		}

		private Task<DeviceRequest> Run(DeviceRequestType type, CancellationToken token, params DeviceRequestValue[] values) {
			var request = new DeviceRequest(this, type, token);
			request.Values.AddRange(values);
			return Run(request);
		}

		private static bool IsCompleteSmlFile(MemoryStream file) {
			var data = file.GetBuffer();
			// The end marker starts 8 bytes before the end of the file, and end >= 8 means at
			// least 16 bytes have arrived. For 40 bytes, bytes 32 to 35 must be 1B and byte 36
			// must be 1A.
			var end = (int)file.Length - 8;
			return end >= 8 && data[end] == 0x1B && data[end + 1] == 0x1B && data[end + 2] == 0x1B && data[end + 3] == 0x1B && data[end + 4] == 0x1A;
		}
	}
}
