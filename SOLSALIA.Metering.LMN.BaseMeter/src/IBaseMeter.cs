using SOLSALIA.Metering.LMN.HDLC;
using SOLSALIA.Metering.Obis;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.LMN.BaseMeter
{

    /// <summary>
    /// Meter contract. Where documented, synchronous timeouts are in seconds and 0 disables them;
    /// the async and CancellationToken overloads take a token instead, or take no timeout at all.
    /// </summary>
    public interface IBaseMeter
    {
        event ServerCertificateValidationCallbackDelegate ServerCertificateValidationCallback;
        event ClientCertificateSelectionCallbackDelegate ClientCertificateSelectionCallback;

        string Ident { get; }
        byte Address { get; }
        bool Online { get; }
        bool Connected { get; }

        HdlcClientStream HdlcClientStream { get; set; }

        /// <summary>
        /// Connects to meter.
        /// </summary>
        /// <param name="timeout">Connection and client timeout in seconds. 0 disables timeout.</param>
        /// <returns>True if connection succeeded.</returns>
        bool ConnectSml(int timeout = 0);

        /// <summary>
        /// Connects to meter.
        /// </summary>
        /// <param name="timeout">Connection and client timeout in seconds. 0 disables timeout.</param>
        /// <returns>True if connection succeeded.</returns>
        bool ConnectSym(int timeout = 0);

        /// <summary>
        /// Writes certs into device.
        /// </summary>
        /// <param name="cert">dec</param>
        /// <param name="certKey">dec</param>
        /// <param name="ca">dec</param>
        /// <param name="mk">dec</param>
        /// <returns>if init is completed successfully</returns>
        bool WriteInitialCerts(byte[] cert, byte[] certKey, byte[] ca, byte[] mk);

        /// <summary>
        /// Writes certs into device.
        /// </summary>
        /// <param name="cert">dec</param>
        /// <param name="certKey">dec</param>
        /// <param name="ca">dec</param>
        /// <param name="mk">dec</param>
        /// <returns>if init is completed successfully</returns>
        Task<bool> WriteInitialCertsAsync(byte[] cert, byte[] certKey, byte[] ca, byte[] mk);
        /// <summary>
        /// Unlike ConnectSml, this takes neither a timeout nor a token, so this signature gives no
        /// way to bound or cancel it.
        /// </summary>
        Task<bool> ConnectSmlAsync();
        /// <summary>
        /// The client certificate and its private key are passed as raw byte arrays; the timeout
        /// defaults to 0, as in ConnectSml.
        /// </summary>
        bool ConnectTlsSml(byte[] clientCertData, byte[] clientCertPrivateKeyData, int timeout = 0);
        Task<bool> ConnectTlsSmlAsync(byte[] clientCertData, byte[] clientCertPrivateKeyData);

        /// <summary>
        /// Disconnects from meter.
        /// </summary>
        /// <param name="timeout">Disconnection timeout in seconds. 0 disables timeout</param>
        void Disconnect(int timeout = 0);

        /// <summary>
        /// Reads registers from meter
        /// </summary>
        /// <param name="ids">List of registers to read</param>
        /// <param name="timeout">Communication timeout in seconds. 0 disables timeout.</param>
        /// <returns>List of read register values</returns>
        MeterValue[] ReadRegisters(ObisId[] ids, int timeout = 0);
        MeterValue ReadRegister(ObisId id, int timeout = 0);

        /// <summary>
        /// Reads registers with value type knows by application in RegisterInfo Type.
        /// </summary>
        /// <param name="ids">requested register ids.</param>
        /// <returns>Received values. If value could not read, value is null, corresponding ResultCode is stored in MeterValue.ResultCode.</returns>
        object[] ReadRegistersRaw(params ObisId[] ids);
        /// <summary>
        /// Cancellable form of the params overload; the token must come first because ids is
        /// params.
        /// </summary>
        object[] ReadRegistersRaw(CancellationToken ct, params ObisId[] ids);

        /// <summary>
        /// Read values of raw registers like ReadRegistersRaw, but in asynchronous manner.
        /// </summary>
        /// <param name="ct">Used to cancel the transaction(s) progress.</param>
        /// <param name="ids">Requested register ids.</param>
        /// <returns>Array of read values. If cancellation was requested, null is returned.</returns>
        Task<object[]> ReadRegistersRawAsync(CancellationToken ct, params ObisId[] ids);

        /// <summary>
        /// Writes a typed value; WriteRegisterRaw below takes the id and an untyped value
        /// separately.
        /// </summary>
        ResultCode WriteRegister(MeterValue value, int timeout = 0);

        /// <summary>
        /// Write raw version of register.
        /// </summary>
        /// <returns>writing result code.</returns>
        ResultCode WriteRegisterRaw(ObisId id, object value); //allows to write "out of range" values e.g. for production devices
        ResultCode WriteRegisterRaw(ObisId id, object value, CancellationToken ct);
        /// <summary>
        /// The async write has no overload without a token; pass CancellationToken.None when
        /// cancellation is not needed.
        /// </summary>
        Task<ResultCode> WriteRegisterRawAsync(ObisId id, object value, CancellationToken ct);
    }
}
