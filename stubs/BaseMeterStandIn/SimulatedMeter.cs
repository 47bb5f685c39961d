// One simulated base meter of the stand-in: the meter side of the LMN HDLC layer (registration, address
// assignment, presence check, SNRM/DISC, I-frames, RR polls), of SML (plain or in TLS 1.2) and of the Sym
// messages that write its certificates, with a register table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Security;
using SOLSALIA.Metering.LMN.BaseMeter.SymMessages;
using SOLSALIA.Metering.LMN.BaseMeter.Utils;
using HashAlgorithm = Org.BouncyCastle.Crypto.Tls.HashAlgorithm;
using SOLSALIA.Metering.LMN.HDLC;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Messages;

namespace BaseMeterStandIn
{
    public class SimulatedMeter
    {
        public static readonly ObisId AttentionOk = 0x8181C7C7FD00UL;
        public static readonly ObisId AttentionUnknownObject = 0x8181C7C7FE0EUL;

        private readonly Random random = new Random();
        private readonly Queue<(byte[] Data, bool Last)> outgoing = new Queue<(byte[] Data, bool Last)>();
        private MemoryStream incoming = new MemoryStream();
        private bool awaitingAck;
        private Task<byte[]> processing;
        private LinkMode mode;
        private TlsServerProtocol tls;
        private MemoryStream tlsPlain = new MemoryStream();
        private int sendSequence;
        private int receiveSequence;

        public SimulatedMeter(string ident, byte[] meterKey = null)
        {
            Ident = ident;
            MeterKey = meterKey ?? new byte[16];
            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new System.Security.Cryptography.X509Certificates.CertificateRequest("CN=" + ident, key, HashAlgorithmName.SHA256);
                MeterCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)).RawData;
                MeterPrivateKey = key.ExportPkcs8PrivateKey();
            }
        }

        private enum LinkMode
        {
            None,
            Sml,
            Tls,
            Sym,
        }

        /// <summary>The 14-character ident, e.g. "1DRX0012345678".</summary>
        public string Ident { get; }

        public byte Address { get; private set; }

        public bool Connected { get; private set; }

        /// <summary>False: the meter ignores the bus, as if it were gone.</summary>
        public bool Answering { get; set; } = true;

        /// <summary>Register values as SML values (ulong, long, bool, byte[]).</summary>
        public ConcurrentDictionary<ObisId, object> Registers { get; } = new ConcurrentDictionary<ObisId, object>();

        /// <summary>Scaler and unit of the scaled registers.</summary>
        public ConcurrentDictionary<ObisId, CosemScalerUnit> ScalerUnits { get; } = new ConcurrentDictionary<ObisId, CosemScalerUnit>();

        /// <summary>The meter key of the Sym messages.</summary>
        public byte[] MeterKey { get; }

        public uint TransmissionCounter { get; set; } = 100;

        /// <summary>The TLS server certificate (DER), written by Sym SetMeterCertKey.</summary>
        public byte[] MeterCertificate { get; private set; }

        /// <summary>The TLS server key (PKCS#8 DER), written by Sym SetMeterCertKey.</summary>
        public byte[] MeterPrivateKey { get; private set; }

        /// <summary>The client certificate that TLS accepts (DER), written by Sym SetGatewayCert; null: any.</summary>
        public byte[] GatewayCertificate { get; private set; }

        public void Reset()
        {
            Address = HdlcFrame.UnassignedAddress;
            Connected = false;
        }

        public async Task Receive(HdlcFrame frame, MeterBus bus)
        {
            if (!Answering)
            {
                return;
            }

            if (frame.Destination == HdlcFrame.BroadcastAddress && frame.Control == HdlcFrame.Ui && frame.Info.Length > 1)
            {
                ReceiveBroadcast(frame.Info, bus);
                return;
            }

            if (Address == HdlcFrame.UnassignedAddress || frame.Destination != Address)
            {
                return;
            }

            var answer = Answer(frame);
            if (answer != null)
            {
                answer.Destination = HdlcFrame.MasterAddress;
                answer.Source = Address;
                await bus.Send(answer);
            }
        }

        /// <summary>
        /// Processes a complete message from the master and returns the answer, or null; the first message of a link
        /// tells its kind: a TLS record (16), a Sym request (01 to 05) or an SML file.
        /// </summary>
        private byte[] Process(byte[] message)
        {
            if (mode == LinkMode.None)
            {
                mode = message[0] == 0x16 ? LinkMode.Tls : message[0] >= 1 && message[0] <= 5 ? LinkMode.Sym : LinkMode.Sml;
                if (mode == LinkMode.Tls)
                {
                    tls = new TlsServerProtocol(new SecureRandom());
                    tls.Accept(new MeterTlsServer(this));
                }
            }

            switch (mode)
            {
                case LinkMode.Tls:
                    return AnswerTls(message);
                case LinkMode.Sym:
                    return AnswerSym(message);
                default:
                    return AnswerSml(message);
            }
        }

        private byte[] AnswerTls(byte[] records)
        {
            try
            {
                tls.OfferInput(records);
                var plain = new byte[tls.GetAvailableInputBytes()];
                tls.ReadInput(plain, 0, plain.Length);
                tlsPlain.Write(plain, 0, plain.Length);
                var file = tlsPlain.ToArray();
                if (file.Length >= 16 && file[file.Length - 8] == 0x1B && file[file.Length - 4] == 0x1A)
                {
                    tlsPlain = new MemoryStream();
                    var answer = AnswerSml(file);
                    tls.OfferOutput(answer, 0, answer.Length);
                }
            }
            catch (Exception)
            {
                // alert or refused handshake: the alert goes out, the link stays in its TLS state until opened anew
            }

            var output = new byte[tls.GetAvailableOutputBytes()];
            tls.ReadOutput(output, 0, output.Length);
            return output.Length > 0 ? output : null;
        }

        /// <summary>
        /// Answers a Sym request: requests carry the LENC / LMAC keys, answers the KENC / KMAC keys, each derived from
        /// the meter key and the message's transmission counter; a refused request (wrong MAC, old counter) gets status 01.
        /// </summary>
        private byte[] AnswerSym(byte[] message)
        {
            var command = message[0];
            var counter = (uint)((message[5] << 24) | (message[6] << 16) | (message[7] << 8) | message[8]);
            byte[] payload = { 1 };
            try
            {
                var request = new SymMessageFrame(message, c => SymKeyCalculation.Derive(MeterKey, CmacType.LMAC, c), c => SymKeyCalculation.Derive(MeterKey, CmacType.LENC, c));
                if (command == (byte)SymMessageCommand.Req_1_TransmissionCounter)
                {
                    counter = TransmissionCounter;
                    payload = new[] { (byte)(counter >> 24), (byte)(counter >> 16), (byte)(counter >> 8), (byte)counter };
                }
                else if (counter > TransmissionCounter)
                {
                    TransmissionCounter = counter;
                    payload = AnswerSym((SymMessageCommand)command, request.EncBytes);
                }
            }
            catch (Exception)
            {
                // wrong MAC: refused
            }

            return new SymMessageFrame((SymMessageCommand)(command | 0x80), counter, payload,
                () => SymKeyCalculation.Derive(MeterKey, CmacType.KMAC, counter), () => SymKeyCalculation.Derive(MeterKey, CmacType.KENC, counter)).ToByteArray();
        }

        private byte[] AnswerSym(SymMessageCommand command, byte[] data)
        {
            switch (command)
            {
                case SymMessageCommand.Req_2_GetAlgorithms:
                    return new byte[] { 0xC0, 0x23, 0xC0, 0x24 };
                case SymMessageCommand.Req_5_GetMaxFragmentLen:
                    return new byte[] { 0, 0, 0x04, 0 };
                case SymMessageCommand.Req_3_SetMeterCertKey:
                    var certLength = (data[0] << 8) | data[1];
                    MeterCertificate = data.Skip(2).Take(certLength).ToArray();
                    MeterPrivateKey = data.Skip(4 + certLength).ToArray();
                    return new byte[] { 0 };
                case SymMessageCommand.Req_4_SetGatewayCert:
                    GatewayCertificate = data;
                    return new byte[] { 0 };
                default:
                    return new byte[] { 1 };
            }
        }

        private byte[] AnswerSml(byte[] file)
        {
            var answers = new List<Message>();
            foreach (var request in SmlFile.Read(file))
            {
                answers.Add(new Message { TransactionId = request.TransactionId, Body = AnswerSml(request) });
            }

            return SmlFile.Write(answers);
        }

        private ISmlType AnswerSml(Message request)
        {
            switch (request.Type)
            {
                case MessageBodyChoice.OpenRequest:
                    return new OpenResponse { ClientId = request.OpenRequest.ClientId, ReqFileId = request.OpenRequest.ReqFileId, ServerId = request.OpenRequest.ServerId, Version = 1 };
                case MessageBodyChoice.GetProcParameterRequest:
                    var path = request.GetProcParameterRequest.TreePathAsBytes;
                    var id = ObisId.Parse(path[0].Take(6).ToArray());
                    if (!Registers.TryGetValue(id, out var value))
                    {
                        return Attention(request, AttentionUnknownObject);
                    }

                    var tree = new Tree { NameAsBytes = path[0], Childs = new List<Tree> { new Tree { NameAsBytes = new byte[] { 0, 2 }, Value = value } } };
                    if (ScalerUnits.TryGetValue(id, out var scalerUnit))
                    {
                        tree.Childs.Add(new Tree { NameAsBytes = new byte[] { 0, 3 }, Value = scalerUnit });
                    }

                    return new GetProcParameterResponse { ServerId = request.ServerId, TreePathAsBytes = path, Tree = tree };
                case MessageBodyChoice.SetProcParameterRequest:
                    var set = request.SetProcParameterRequest;
                    var register = ObisId.Parse(set.TreePathAsBytes[0].Take(6).ToArray());
                    if (!Registers.ContainsKey(register))
                    {
                        return Attention(request, AttentionUnknownObject);
                    }

                    Registers[register] = set.Tree.Childs?.FirstOrDefault()?.Value ?? set.Tree.Value;
                    return Attention(request, AttentionOk);
                default:
                    return new CloseResponse();
            }
        }

        private static AttentionResponse Attention(Message request, ObisId attention)
        {
            return new AttentionResponse { ServerId = request.ServerId, AttentionNo = attention };
        }

        private void ReceiveBroadcast(byte[] info, MeterBus bus)
        {
            var ident = Encoding.ASCII.GetBytes(Ident);
            switch (info[0])
            {
                case LmnMaster.RegisterRequest when Address == HdlcFrame.UnassignedAddress:
                    SendInSlot(bus, random.Next(info[1]), HdlcFrame.UnassignedAddress, LmnMaster.RegisterRequest, ident);
                    break;
                case LmnMaster.AssignAddress when info.Skip(2).SequenceEqual(ident):
                    Address = info[1];
                    Connected = false;
                    SendInSlot(bus, 0, Address, LmnMaster.AssignAddress, ident);
                    break;
                case LmnMaster.PresenceRequest when Address != HdlcFrame.UnassignedAddress:
                    SendInSlot(bus, Address % info[1], Address, LmnMaster.PresenceRequest, ident);
                    break;
            }
        }

        private void SendInSlot(MeterBus bus, int slot, byte source, byte step, byte[] ident)
        {
            var frame = new HdlcFrame
            {
                Destination = HdlcFrame.MasterAddress,
                Source = source,
                Control = HdlcFrame.Ui,
                Info = new[] { (byte)(step | LmnMaster.ResponseFlag) }.Concat(ident).ToArray(),
            };
            _ = Task.Delay(LmnMaster.SlotTime * slot).ContinueWith(t => bus.Send(frame));
        }

        private HdlcFrame Answer(HdlcFrame frame)
        {
            if (frame.Control == HdlcFrame.Snrm)
            {
                // a message of the old link that is still being processed must not reach the new one
                processing?.Wait();
                Connected = true;
                mode = LinkMode.None;
                tlsPlain = new MemoryStream();
                sendSequence = receiveSequence = 0;
                incoming = new MemoryStream();
                outgoing.Clear();
                awaitingAck = false;
                processing = null;
                return new HdlcFrame { Control = HdlcFrame.Ua };
            }

            if (frame.Control == HdlcFrame.Disc)
            {
                var wasConnected = Connected;
                Connected = false;
                return new HdlcFrame { Control = wasConnected ? HdlcFrame.Ua : HdlcFrame.Dm };
            }

            if (!Connected)
            {
                return new HdlcFrame { Control = HdlcFrame.Dm };
            }

            if (frame.IsInformation)
            {
                if (frame.SendSequence == receiveSequence)
                {
                    receiveSequence = (receiveSequence + 1) & 7;
                    incoming.Write(frame.Info, 0, frame.Info.Length);
                    if (!frame.Segmented)
                    {
                        // the answer is made while the master polls
                        var message = incoming.ToArray();
                        incoming = new MemoryStream();
                        var previous = processing ?? Task.FromResult<byte[]>(null);
                        processing = previous.ContinueWith(p => (p.Result ?? new byte[0]).Concat(Process(message) ?? new byte[0]).ToArray());
                    }
                }

                return new HdlcFrame { Control = HdlcFrame.ReceiveReadyControl(receiveSequence) };
            }

            if (!frame.IsReceiveReady)
            {
                return null;
            }

            if (awaitingAck && frame.ReceiveSequence == ((sendSequence + 1) & 7))
            {
                awaitingAck = false;
                outgoing.Dequeue();
                sendSequence = (sendSequence + 1) & 7;
            }

            if (processing != null && processing.IsCompleted)
            {
                Queue(processing.Result);
                processing = null;
            }

            if (outgoing.Count == 0)
            {
                return new HdlcFrame { Control = HdlcFrame.ReceiveReadyControl(receiveSequence) };
            }

            awaitingAck = true;
            return new HdlcFrame
            {
                Control = HdlcFrame.InformationControl(sendSequence, receiveSequence),
                Info = outgoing.Peek().Data,
                Segmented = !outgoing.Peek().Last,
            };
        }

        private void Queue(byte[] message)
        {
            if (message == null || message.Length == 0)
            {
                return;
            }

            for (int i = 0; i < message.Length; i += HdlcFrame.MaxInfoLength)
            {
                outgoing.Enqueue((message.Skip(i).Take(HdlcFrame.MaxInfoLength).ToArray(), i + HdlcFrame.MaxInfoLength >= message.Length));
            }
        }
    
        /// <summary>
        /// The meter's TLS 1.2 server: its certificate and key, and a client certificate that it requires, checked against
        /// the gateway certificate once one was written.
        /// </summary>
        private class MeterTlsServer : DefaultTlsServer
        {
            private readonly SimulatedMeter meter;

            public MeterTlsServer(SimulatedMeter meter)
            {
                this.meter = meter;
            }

            protected override ProtocolVersion MaximumVersion => ProtocolVersion.TLSv12;

            protected override ProtocolVersion MinimumVersion => ProtocolVersion.TLSv12;

            public override Org.BouncyCastle.Crypto.Tls.CertificateRequest GetCertificateRequest()
            {
                return new Org.BouncyCastle.Crypto.Tls.CertificateRequest(new[] { ClientCertificateType.ecdsa_sign },
                    new System.Collections.ArrayList { new SignatureAndHashAlgorithm(HashAlgorithm.sha256, SignatureAlgorithm.ecdsa) }, null);
            }

            public override void NotifyClientCertificate(Certificate clientCertificate)
            {
                if (clientCertificate == null || clientCertificate.IsEmpty)
                {
                    throw new TlsFatalAlert(AlertDescription.handshake_failure);
                }

                if (meter.GatewayCertificate != null && !clientCertificate.GetCertificateAt(0).GetEncoded().SequenceEqual(meter.GatewayCertificate))
                {
                    throw new TlsFatalAlert(AlertDescription.bad_certificate);
                }
            }

            protected override int[] GetCipherSuites()
            {
                return new[] { CipherSuite.TLS_ECDHE_ECDSA_WITH_AES_128_CBC_SHA256, CipherSuite.TLS_ECDHE_ECDSA_WITH_AES_256_CBC_SHA384 };
            }

            protected override TlsSignerCredentials GetECDsaSignerCredentials()
            {
                var certificate = new Certificate(new[] { X509CertificateStructure.GetInstance(meter.MeterCertificate) });
                return new DefaultTlsSignerCredentials(mContext, certificate, PrivateKeyFactory.CreateKey(meter.MeterPrivateKey),
                    new SignatureAndHashAlgorithm(HashAlgorithm.sha256, SignatureAlgorithm.ecdsa));
            }
        }
    }
}
