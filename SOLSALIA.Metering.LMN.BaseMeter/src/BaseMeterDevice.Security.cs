/*
 * Adds the secured ways of talking to a base meter. One is a TLS client handshake over the HDLC
 * link, with certificate checks handed to the two callback events. The other is an exchange of
 * counter-numbered Sym frames whose keys are derived from a master key. Both connect kinds go
 * through the same queued Connect as plain SML. The tls field decides how ReadAsync reads, and
 * symConnected decides whether certificates may be written. CloseSecured resets both before each
 * connect and on disconnect.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using SOLSALIA.Common.Tls.Plugin;
using SOLSALIA.Metering.LMN.BaseMeter.SymMessages;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using CertificateRequest = Org.BouncyCastle.Crypto.Tls.CertificateRequest;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	/// <summary>
	/// The secured connections of a base meter: SML over TLS 1.2 and the symmetric "Sym" messages that write its initial certificates.
	/// </summary>
	public partial class BaseMeterDevice : IBaseMeter
	{
		/// <summary>
		/// Non-null only after a successful handshake; while it is set, ReadAsync reads through
		/// ReadTlsAsync.
		/// </summary>
		private TlsClientProtocol tls;

		/// <summary>
		/// Set by InternalConnect for a Sym connect and cleared by CloseSecured.
		/// </summary>
		private bool symConnected;

		public event ServerCertificateValidationCallbackDelegate ServerCertificateValidationCallback;

		public event ClientCertificateSelectionCallbackDelegate ClientCertificateSelectionCallback;

		/// <summary>
		/// Blocks until the queued connect finishes; a timeout of 0 or less means no limit.
		/// </summary>
		public bool ConnectSym(int timeout = 0) {
			return Connect(new ConnectParams { ConnectionType = ConnectParams.ConnectionTypes.ConnectionTypeSym }, TokenFor(timeout)).GetAwaiter().GetResult();
		}

		public bool ConnectTlsSml(byte[] clientCertData, byte[] clientCertPrivateKeyData, int timeout = 0) {
			return Connect(TlsParams(clientCertData, clientCertPrivateKeyData), TokenFor(timeout)).GetAwaiter().GetResult();
		}

		/// <summary>
		/// No timeout can be given here, so the call waits until the connect request finishes.
		/// </summary>
		public Task<bool> ConnectTlsSmlAsync(byte[] clientCertData, byte[] clientCertPrivateKeyData) {
			return Connect(TlsParams(clientCertData, clientCertPrivateKeyData), CancellationToken.None);
		}

		public bool WriteInitialCerts(byte[] cert, byte[] certKey, byte[] ca, byte[] mk) {
			return WriteInitialCertsAsync(cert, certKey, ca, mk).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Writes the meter certificate and key and the gateway certificate with Sym messages (on a Sym connection).
		/// </summary>
		public async Task<bool> WriteInitialCertsAsync(byte[] cert, byte[] certKey, byte[] ca, byte[] mk) {
			// The certificate writing runs as a queued action, and any result that is not a bool
			// counts as failure.
			var request = await Run(new DeviceRequest(this, device => device.InternalWriteInitialCerts(cert, certKey, ca, mk), CancellationToken.None));
			return request.ActionResult as bool? ?? false;
		}

		private static ConnectParams TlsParams(byte[] clientCertData, byte[] clientCertPrivateKeyData) {
			// The certificate is parsed here on the caller's thread, so bad certificate bytes
			// throw before anything is queued. The key bytes are only wrapped here and are parsed
			// later in GetClientCredentials.
			return new ConnectParams {
				ConnectionType = ConnectParams.ConnectionTypes.ConnectionTypeSsl,
				ClientCert = X509CertificateLoader.LoadCertificate(clientCertData),
				PrivateKey = new CertificatePrivateKey(clientCertPrivateKeyData)
			};
		}

		/// <summary>
		/// Runs the TLS 1.2 client handshake over the open HDLC link; null when it failed.
		/// </summary>
		private Task<Stream> ConnectTls(ConnectParams connectParams, CancellationToken token) {
			// The handshake blocks, so it runs on the thread pool, and the token only stops it
			// from starting. A failed handshake returns null, which InternalConnect turns into
			// Connected = false.
			return Task.Run(() => {
				tls = new TlsClientProtocol(HdlcClientStream, new SecureRandom());
				try {
					tls.Connect(new BaseMeterTlsClient(this, connectParams));
					return tls.Stream;
				}
				catch (Exception) {
					tls = null;
					return (Stream)null;
				}
			}, token);
		}

		/// <summary>
		/// Reads from the TLS stream only when the link holds data, so that a cancelled read leaves no record half read.
		/// </summary>
		private async Task<int> ReadTlsAsync(byte[] buffer, CancellationToken token) {
			// Each round awaits a zero-byte read with no buffer, checks DataAvailable again, and
			// pauses for PollInterval when still empty. Cancellation throws from these awaits,
			// before the TLS stream is touched.
			while (!HdlcClientStream.DataAvailable) {
				await HdlcClientStream.ReadAsync(null, 0, 0, token);
				if (!HdlcClientStream.DataAvailable) {
					await Task.Delay(HdlcClientStream.PollInterval, token);
				}
			}
			return tls.Stream.Read(buffer, 0, buffer.Length);
		}

		private void CloseSecured() {
			try {
				tls?.Close();
			}
			catch (Exception) {
				// the meter is gone already
			}
			// Reset even when Close threw, so the next connect starts from the plain link.
			tls = null;
			symConnected = false;
		}

		private async Task<object> InternalWriteInitialCerts(byte[] cert, byte[] certKey, byte[] ca, byte[] mk) {
			// Connected alone would also be true for an SML or TLS link, so the Sym flag is
			// required too.
			if (!Connected || !symConnected) {
				return false;
			}
			try {
				// One 30-second limit covers all five exchanges together, not each one.
				var token = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;
				// The meter's counter comes from the first reply, and each later request
				// increments it first. With 7 the requests use 8, 9, 10 and 11.
				var counter = BitConverterReverse.ToUInt32((await ExchangeSym(SymMessageCommand.Req_1_TransmissionCounter, 0, null, mk, token)).EncBytes, 0);
				var algorithms = (await ExchangeSym(SymMessageCommand.Req_2_GetAlgorithms, ++counter, null, mk, token)).EncBytes;
				// The list is read as big-endian 16-bit ids, so bytes 12 34 give 0x1234. One id
				// defined in CypherSuites is enough, and an odd trailing byte is ignored.
				if (!Enumerable.Range(0, algorithms.Length / 2).Any(i => Enum.IsDefined(typeof(CypherSuites), (ushort)((algorithms[2 * i] << 8) | algorithms[2 * i + 1])))) {
					return false;
				}
				var fragmentLength = (await ExchangeSym(SymMessageCommand.Req_5_GetMaxFragmentLen, ++counter, null, mk, token)).EncBytes;
				if (!Enum.IsDefined(typeof(FragmentLength), BitConverterReverse.ToUInt32(fragmentLength, 0))) {
					return false;
				}
				// Certificate and key each get a two-byte big-endian length, so a 300-byte
				// certificate is prefixed with 01 2C.
				var certAndKey = LengthPrefixed(cert).Concat(LengthPrefixed(certKey)).ToArray();
				// Because of &&, the gateway certificate is only sent after the meter accepted
				// certificate and key.
				return IsAccepted(await ExchangeSym(SymMessageCommand.Req_3_SetMeterCertKey, ++counter, certAndKey, mk, token))
					&& IsAccepted(await ExchangeSym(SymMessageCommand.Req_4_SetGatewayCert, ++counter, ca, mk, token));
			}
			catch (Exception) {
				// Timeouts, MAC errors and unexpected replies all end as false rather than an
				// exception.
				return false;
			}
		}

		/// <summary>
		/// Sends a Sym request (keys LENC / LMAC) and reads its response (keys KENC / KMAC); a wrong MAC throws.
		/// </summary>
		private async Task<SymMessageFrame> ExchangeSym(SymMessageCommand command, uint counter, byte[] payload, byte[] mk, CancellationToken token) {
			// The request keys are derived from the master key and this request's counter.
			var request = new SymMessageFrame(command, counter, payload,
				() => SymKeyCalculation.Derive(mk, CmacType.LMAC, counter), () => SymKeyCalculation.Derive(mk, CmacType.LENC, counter)).ToByteArray();
			await HdlcClientStream.WriteAsync(request, 0, request.Length, token);
			var response = new MemoryStream();
			var buffer = new byte[1024];
			// Reads until at least 9 bytes are in and the total reaches the big-endian length in
			// bytes 1 to 4, so a frame announcing 40 bytes waits for all 40. The 9-byte check
			// keeps that length read inside received data.
			while (response.Length < 9 || response.Length < BitConverterReverse.ToUInt32(response.GetBuffer(), 1)) {
				response.Write(buffer, 0, await HdlcClientStream.ReadAsync(buffer, 0, buffer.Length, token));
			}
			// The response keys are derived from the counter that the frame itself carries, passed
			// in as c.
			var frame = new SymMessageFrame(response.ToArray(), c => SymKeyCalculation.Derive(mk, CmacType.KMAC, c), c => SymKeyCalculation.Derive(mk, CmacType.KENC, c));
			// A reply carries the request command plus 0x80; anything else throws, and
			// InternalWriteInitialCerts turns that into false.
			if (frame.Command != (byte)command + 0x80) {
				throw new IOException("Unexpected Sym response " + frame.Command);
			}
			return frame;
		}

		private static bool IsAccepted(SymMessageFrame response) {
			// Any payload other than one zero byte counts as a refusal.
			return response.EncBytes.Length == 1 && response.EncBytes[0] == 0;
		}

		private static byte[] LengthPrefixed(byte[] data) {
			return new[] { (byte)(data.Length >> 8), (byte)data.Length }.Concat(data).ToArray();
		}

		/// <summary>
		/// The TLS client of a meter connection: the cipher suites of CypherSuites, the meter's chain to the validation
		/// callback (no handler refuses) and the client certificate with its ECDSA key.
		/// </summary>
		private class BaseMeterTlsClient : DefaultTlsClient, TlsAuthentication {
			private readonly BaseMeterDevice device;
			private readonly ConnectParams connectParams;
			/// <summary>
			/// Filled when the meter's chain arrives and later passed to the selection callback.
			/// TLS 1.2 sends the server certificate before the certificate request, so it is set by
			/// then.
			/// </summary>
			private X509CertificateCollection serverCertificates;

			public BaseMeterTlsClient(BaseMeterDevice device, ConnectParams connectParams) {
				this.device = device;
				this.connectParams = connectParams;
			}

			/// <summary>
			/// Offers every CypherSuites value, in the numeric order Enum.GetValues returns.
			/// </summary>
			public override int[] GetCipherSuites() {
				return Enum.GetValues(typeof(CypherSuites)).Cast<CypherSuites>().Select(s => (int)s).ToArray();
			}

			public override TlsAuthentication GetAuthentication() {
				return this;
			}

			public void NotifyServerCertificate(Certificate serverCertificate) {
				// Each certificate of the chain is re-encoded and loaded as a .NET certificate, in
				// the order the meter sent them.
				serverCertificates = new X509CertificateCollection(serverCertificate.GetCertificateList().Select(c => (X509Certificate)X509CertificateLoader.LoadCertificate(c.GetEncoded())).ToArray());
				var validation = device.ServerCertificateValidationCallback;
				// Throwing the fatal alert aborts the handshake, and ConnectTls then returns null.
				if (validation == null || !validation(serverCertificates)) {
					throw new TlsFatalAlert(AlertDescription.bad_certificate);
				}
			}

			public TlsCredentials GetClientCredentials(CertificateRequest certificateRequest) {
				if (connectParams.ClientCert == null || connectParams.PrivateKey == null) {
					return null;
				}
				var selection = device.ClientCertificateSelectionCallback;
				// Any callback result other than 0 means no client certificate is sent.
				if (selection != null && selection(new[] { new X509CertificateCollection(new[] { connectParams.ClientCert }) }, serverCertificates) != 0) {
					return null;
				}
				var certificate = new Certificate(new[] { X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(connectParams.ClientCert.GetRawCertData())) });
				// The PKCS#8 key is parsed only here, so bad key data fails the handshake rather
				// than the earlier call.
				AsymmetricKeyParameter key = PrivateKeyFactory.CreateKey(connectParams.PrivateKey.Pkcs8Data);
				// Signs with ECDSA over SHA-256, using the base class's handshake context
				// mContext.
				return new DefaultTlsSignerCredentials(mContext, certificate, key, new SignatureAndHashAlgorithm(HashAlgorithm.sha256, SignatureAlgorithm.ecdsa));
			}
		}
	}
}
