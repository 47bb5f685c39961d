// One simulated base meter of the stand-in: the meter side of the LMN HDLC layer (registration, address
// assignment, presence check, SNRM/DISC, I-frames, RR polls) and of SML, with a register table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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
        private int sendSequence;
        private int receiveSequence;

        public SimulatedMeter(string ident)
        {
            Ident = ident;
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

        /// <summary>Processes a complete message from the master and returns the answer; SML files get an SML answer.</summary>
        protected virtual byte[] Process(byte[] message)
        {
            return AnswerSml(message);
        }

        protected byte[] AnswerSml(byte[] file)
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
                Connected = true;
                sendSequence = receiveSequence = 0;
                incoming = new MemoryStream();
                outgoing.Clear();
                awaitingAck = false;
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
                        var message = incoming.ToArray();
                        incoming = new MemoryStream();
                        Queue(Process(message));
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
            if (message == null)
            {
                return;
            }

            for (int i = 0; i < message.Length; i += HdlcFrame.MaxInfoLength)
            {
                outgoing.Enqueue((message.Skip(i).Take(HdlcFrame.MaxInfoLength).ToArray(), i + HdlcFrame.MaxInfoLength >= message.Length));
            }
        }
    }
}
