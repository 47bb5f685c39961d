/*
 * Runs one background loop that owns an HDLC master over a stream, finds base meter devices on a
 * local meter network and passes every request to them through a single blocking queue. Callers
 * and devices add DeviceRequest objects to the queue, through Suspend, Resume, DiscoverDevices or
 * a device's NewDeviceRequest event. CommunicationThread takes them one at a time, does the read,
 * write, connect, disconnect or action, stores results in the request and sets its FinshedEvent so
 * the waiting caller resumes. When the queue is idle, the loop alternates between searching for
 * new devices and checking that known ones still answer, raising discovery, disappearance and
 * status events. Start must run before any request is processed, and Stop cancels the loop and
 * releases requests still queued.
 */
using SOLSALIA.Metering.LMN.HDLC;
using SOLSALIA.Metering.LMN.HDLC.Logger;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml;
using SOLSALIA.Metering.Sml.ComplexTypes;
using SOLSALIA.Metering.Sml.Messages;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
    /// <summary>
    /// Holds the device list, the request queue and the master; discovery inside
    /// CommunicationThread changes the device list, and Start clears it again.
    /// </summary>
    public class LocalMeterNetwork
    {
        /// <summary>
        /// Created in Start from the given stream, then disposed and set to null when
        /// CommunicationThread ends.
        /// </summary>
        private LmnMaster master;
        /// <summary>
        /// Replaced on each Start; cancelling it ends CommunicationThread, and it is linked into
        /// every per-request token.
        /// </summary>
        private CancellationTokenSource cts;
        private readonly LoggerWrapper logger;
        /// <summary>
        /// Static counter shared by all instances; each message built here takes the next value
        /// into its transaction id, and as a byte it wraps from 255 back to 0.
        /// </summary>
        private static byte transactionId = 0;

        /// <summary>
        /// While no devices are known, the getter returns 2 seconds whatever was set, so an empty
        /// network is searched often; once a device exists, the stored period (15 s by default)
        /// applies.
        /// </summary>
        public TimeSpan DiscoveryPeriode
        {
            get
            {
                if (devices.Count == 0) {
                    return TimeSpan.FromSeconds(2);
                }
                return discoveryPeriode;
            }
            set { discoveryPeriode = value; }
        }

        /// <summary>
        /// When true, a Read request with more than one value is packed into one SML file by
        /// ReadRegisters instead of one round trip per register.
        /// </summary>
        private readonly bool enableReadInSingleRequestFile = true;
        /// <summary>
        /// Upper bound for a Connect request; it is linked with the request token, so either one
        /// can cancel InternalConnect.
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = System.TimeSpan.FromSeconds(65);

        public event Action<BaseMeterDevice> DeviceDiscovered;
        public event Action<BaseMeterDevice> DeviceDisappeared;
        public event Action DeviceDiscoverFinished;
        /// <summary>
        /// Raised through OnStatusChanged, and only when the status differs from the last one
        /// reported.
        /// </summary>
        public event Action<LocalMeterNetworkStatus> StatusChanged;

        private LocalMeterNetworkStatus currentStatus = LocalMeterNetworkStatus.Offline;
        private readonly List<BaseMeterDevice> devices = new List<BaseMeterDevice>();
        /// <summary>
        /// Hand-off between callers and CommunicationThread; producers add from any thread, and the
        /// loop takes one request at a time, which keeps bus traffic sequential.
        /// </summary>
        private readonly BlockingCollection<DeviceRequest> deviceRequests = new BlockingCollection<DeviceRequest>();
        private Task communicationTask = null;
        private TimeSpan discoveryPeriode = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Set in CommunicationThread's finally block; Stop waits on it after awaiting the task.
        /// </summary>
        private readonly AutoResetEvent stoppedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Wraps the given logger with the "LMN" tag; the token source made here is replaced by
        /// Start.
        /// </summary>
        public LocalMeterNetwork(SOLSALIA.Metering.LMN.HDLC.Logger.ILogger logger) {
            this.logger = new LoggerWrapper("LMN") { Logger = logger };
            this.cts = new CancellationTokenSource();
        }

        /// <summary>
        /// The order matters: the master must exist before the loop starts, because
        /// CommunicationThread calls DiscoverNewDevices on it at once. Unwrap turns the
        /// Task&lt;Task&gt; that StartNew returns for an async delegate into a task that completes
        /// when the loop itself ends, not at its first await.
        /// </summary>
        public void Start(Stream stream) {
            this.devices.Clear();
            this.master = new LmnMaster(stream, this.logger);
            this.cts = new CancellationTokenSource();
            this.communicationTask = Task.Factory.StartNew(this.CommunicationThread, TaskCreationOptions.LongRunning).Unwrap();
        }

        /// <summary>
        /// Cancels the loop and waits for it to end, then sets FinshedEvent on every request still
        /// queued so their callers do not wait forever; those requests get no results. If the loop
        /// has already completed, it only cancels.
        /// </summary>
        public async Task Stop() {
            this.cts?.Cancel();
            if (communicationTask != null && !communicationTask.IsCompleted) {
                await this.communicationTask;
                while (deviceRequests.Count > 0) {
                    deviceRequests.Take().FinshedEvent.Set();
                }
                // The loop's finally block sets this after disposing the master.
                this.stoppedEvent.WaitOne();
            }
        }

        /// <summary>
        /// Queued like any other request, so it takes effect in order; while suspended, the loop
        /// completes every request except Resume without doing it, and idle discovery stops.
        /// </summary>
        public async Task Suspend() {
            var deviceRequest = new DeviceRequest(null, DeviceRequestType.Suspend, CancellationToken.None);
            this.deviceRequests.Add(deviceRequest);
            await deviceRequest.FinshedEvent.WaitAsync();
        }

        /// <summary>
        /// Clears the suspended state; Resume is the one request type the loop still carries out
        /// while suspended.
        /// </summary>
        public async Task Resume() {
            var deviceRequest = new DeviceRequest(null, DeviceRequestType.Resume, CancellationToken.None);
            this.deviceRequests.Add(deviceRequest);
            await deviceRequest.FinshedEvent.WaitAsync();
        }

        /// <summary>
        /// Asks the loop to search for new devices, then check the known ones, and restart the idle
        /// discovery timer; the returned task finishes after both.
        /// </summary>
        public async Task DiscoverDevices() {
            var deviceRequest = new DeviceRequest(null, DeviceRequestType.DiscoverDevices, CancellationToken.None);
            this.deviceRequests.Add(deviceRequest);
            await deviceRequest.FinshedEvent.WaitAsync();
        }

        /// <summary>
        /// Sends one SML file of open, one get-parameter message per register and close, and
        /// returns the reply's values in message order. An unconnected device, an unsupported
        /// register, no reply or a reply of fewer than three messages yields a one-element array
        /// holding a ResultCode, which CommunicationThread then gives to every requested value.
        /// </summary>
        private async Task<object[]> ReadRegisters(BaseMeterDevice device, ObisId[] registers, CancellationToken token) {
            if (!device.Connected) {
                return new object[] { ResultCode.NotConnected };
            }

            // Send and receive request
            var requestFile = new List<Message>();
            AddOpenRequestMessage(device, requestFile);
            // Any stops at the first unsupported register, so the whole batch is rejected and
            // nothing is sent.
            if (registers.Any(register => !AddProcParamRequestMessage(device, register, requestFile))) {
                return new object[] { ResultCode.UnsupportedRegister };
            }
            AddCloseRequestMessage(requestFile);
            await device.WriteAsync(SmlFile.Write(requestFile, true), token);
            var file = await device.ReadAsync(token);
            if (file == null) {
                return new object[] { ResultCode.InvalidSmlFile };
            }

            // Parse response
            var parsedMessages = SmlFile.Read(file);
            if (parsedMessages.Count < 3) {
                return new object[] { ResultCode.InvalidSmlFile };
            }
            var result = new List<object>();
            // Each get-parameter response becomes a MeterValue named by the OBIS id in the reply
            // tree, and each attention response becomes a ResultCode by its number; other messages
            // add nothing. For three registers answered fully, result holds three MeterValues,
            // matched to the requests by position.
            foreach (Message parsedMessage in parsedMessages) {
                var body = parsedMessage.GetProcParameterResponse;
                if (body != null) {
                    var value = new MeterValue(body.Tree.Childs, body.Tree.NameAsObis);
                    result.Add(value);
                }
                if (parsedMessage.AttentionResponse != null) {
                    result.Add((ResultCode)(ulong)parsedMessage.AttentionResponse.AttentionNo);
                }
            }
            // Reached when the reply holds no parameter or attention responses, for example only
            // open and close responses.
            if (result.Count < 1) {
                return new object[] { ResultCode.Error };
            }
            return result.ToArray();
        }

        /// <summary>
        /// Issues a zero-length read on the device's HDLC client stream and skips devices that are
        /// not connected.
        /// </summary>
        private async Task KeepAlive(BaseMeterDevice device, CancellationToken token) {
            if (!device.Connected) {
                return;
            }
            await device.HdlcClientStream.ReadAsync(null, 0, 0, token);
        }

        /// <summary>
        /// Reads one register with retries: up to 5 sends, each followed by up to 3 waits of 3
        /// seconds for a reply. A silent device therefore costs up to 15 waits, roughly 45 seconds,
        /// before ResultCode.Unknown is returned.
        /// </summary>
        private async Task<object> ReadRegister(BaseMeterDevice device, ObisId register, CancellationToken token) {
            if (!device.Connected) {
                return ResultCode.NotConnected;
            }

            // Send and receive request
            var requestFile = new List<Message>();
            AddOpenRequestMessage(device, requestFile);
            if (!AddProcParamRequestMessage(device, register, requestFile)) {
                return ResultCode.UnsupportedRegister;
            }
            AddCloseRequestMessage(requestFile);

            var sw = Stopwatch.StartNew();
            // Sets the timeout on the one shared master, so it stays in effect for later requests
            // to every device.
            this.master.FrameAckTimeout = TimeSpan.FromMilliseconds(3000);
            byte[] file = null;
            for (int j = 0; j < 5 && !token.IsCancellationRequested; j++) {
                Trace.WriteLine("Received Register: write request");
                await device.WriteAsync(SmlFile.Write(requestFile, true), token);
                for (int c = 0; c < 3 && !token.IsCancellationRequested; c++) {
                    Trace.WriteLine("Received Register: wait for response");
                    // A fresh 3-second timeout for each wait, linked with the caller's token, so
                    // one slow read only ends that wait.
                    using var ctsTimeout = new CancellationTokenSource(3000);
                    using var ctsAll = CancellationTokenSource.CreateLinkedTokenSource(token, ctsTimeout.Token);
                    try {
                        file = await device.ReadAsync(ctsAll.Token);
                        if (file != null) {
                            break;
                        }
                    }
                    catch (TimeoutException) {
                        // A TimeoutException is swallowed only when the 3-second source has fired,
                        // which lets the loop retry; any other timeout propagates to
                        // CommunicationThread, which stores it on the request.
                        if (!ctsTimeout.IsCancellationRequested) {
                            throw;
                        }
                    }
                }
                if (file != null) break;
                Trace.WriteLine($"Received Register: failed {j}");
            }
            if (file == null) {
                return ResultCode.Unknown;
            }
            Trace.WriteLine($"Received Register: {sw.ElapsedMilliseconds} ms -> " + BitConverter.ToString(file));

            // Parse response
            var parsedMessages = SmlFile.Read(file);
            // With other than three messages, a second message that is an attention response still
            // gives its code, for example a two-message reply of open response and attention;
            // anything else is InvalidSmlFile.
            if (parsedMessages.Count != 3) {
                if (parsedMessages.Count >= 2 && parsedMessages[1].Type == MessageBodyChoice.AttentionResponse) {
                    return (ResultCode)(ulong)parsedMessages[1].AttentionResponse.AttentionNo;
                }
                return ResultCode.InvalidSmlFile;
            }
            var body = parsedMessages[1].GetProcParameterResponse;
            if (body != null) {
                // The value is labelled with the requested register, whereas ReadRegisters uses
                // the name found in the reply.
                var value = new MeterValue(body.Tree.Childs, register);
                return value;
            }
            if (parsedMessages[1].AttentionResponse != null) {
                return (ResultCode)(ulong)parsedMessages[1].AttentionResponse.AttentionNo;
            }
            return ResultCode.Error;
        }

        /// <summary>
        /// This builder and the two below use the same three fixed bytes followed by the next
        /// counter value, so the messages of one file differ in their last byte.
        /// </summary>
        private static void AddCloseRequestMessage(List<Message> requestFile) {
            requestFile.Add(new Message {
                CloseRequest = new CloseRequest(),
                TransactionId = new byte[] { 0x01, 0x02, 0x03, transactionId++ }
            });
        }

        /// <summary>
        /// The open request addresses the device by its ServerId and carries fixed client and
        /// request-file identifiers.
        /// </summary>
        private static void AddOpenRequestMessage(BaseMeterDevice device, List<Message> requestFile) {
            requestFile.Add(new Message {
                OpenRequest = new OpenRequest {
                    ServerId = device.ServerId,
                    ClientId = new byte[] { 0x44, 0x5a, 0x47, 0x2d, 0x42, 0x4d, 0x56, 0x49, 0x45, 0x57 },
                    ReqFileId = new byte[] { 0x44, 0x5a, 0x47 }
                },
                TransactionId = new byte[] { 0x01, 0x02, 0x03, transactionId++ }
            });
        }

        /// <summary>
        /// Returns false without adding a message if the register is not in SupportedRegisters or
        /// its COSEM class has no case here. The first path element is the OBIS bytes, then the
        /// class id bytes, then a zero byte. Register adds the element 00 02, while Demand,
        /// ExtendedRegister and ProfileGeneric add 00 02 and 00 03.
        /// </summary>
        private static bool AddProcParamRequestMessage(BaseMeterDevice device, ObisId register, List<Message> requestFile) {
            List<byte> cosemId = new List<byte>(register.ToArray());
            if (!BaseMeterDevice.SupportedRegisters.ContainsKey(register)) {
                return false;
            }
            var registerInfo = BaseMeterDevice.SupportedRegisters[register];
            cosemId.AddRange(CosemClassIdHelper.ToBytes(registerInfo.CosemClass));
            cosemId.Add(0);
            List<byte[]> treePath = null;
            switch (registerInfo.CosemClass) {
                case CosemClassId.Register:
                    treePath = new List<byte[]> { cosemId.ToArray(), new byte[] { 0, 0x02 } };
                    break;
                case CosemClassId.Demand:
                case CosemClassId.ExtendedRegister:
                case CosemClassId.ProfileGeneric:
                    treePath = new List<byte[]> { cosemId.ToArray(), new byte[] { 0, 0x02 }, new byte[] { 0, 0x03 } };
                    break;
                default:
                    return false;
            }
            requestFile.Add(new Message {
                GetProcParameterRequest = new GetProcParameterRequest {
                    ServerId = device.ServerId,
                    TreePathAsBytes = treePath
                },
                TransactionId = new byte[] { 0x01, 0x02, 0x03, transactionId++ }
            });
            return true;
        }

        /// <summary>
        /// Sends open, one set-parameter request whose tree carries the converted value under
        /// element 00 02, and close in one file, then polls for the reply. Returns
        /// UnsupportedRegister or UnsupportedCosemClass before sending anything, InvalidSmlFile if
        /// no reply comes, the attention code if the second reply message is an attention, and null
        /// otherwise, also for replies without exactly three messages.
        /// </summary>
        private async Task<object> WriteRegister(BaseMeterDevice device, ObisId register, object value, CancellationToken token) {
            // Send
            var requestFile = new List<Message>();
            requestFile.Add(new Message() {
                TransactionId = new byte[] { 0x01, 0x02, 0x03, transactionId++ },
                OpenRequest = new OpenRequest {
                    ServerId = device.ServerId,
                    ClientId = new byte[] { 0x44, 0x5a, 0x47, 0x2d, 0x42, 0x4d, 0x56, 0x49, 0x45, 0x57 },
                    ReqFileId = new byte[] { 0x01, 0x02, 0x03, 0x04 }
                }
            });
            List<byte> cosemId = new List<byte>(register.ToArray());
            if (!BaseMeterDevice.SupportedRegisters.ContainsKey(register)) {
                return ResultCode.UnsupportedRegister;
            }
            var registerInfo = BaseMeterDevice.SupportedRegisters[register];
            cosemId.AddRange(CosemClassIdHelper.ToBytes(registerInfo.CosemClass));
            cosemId.Add(0);
            List<byte[]> treePath = null;
            switch (registerInfo.CosemClass) {
                case CosemClassId.Register:
                    treePath = new List<byte[]> { cosemId.ToArray(), new byte[] { 0x00, 0x02 } };
                    break;
                case CosemClassId.Demand:
                case CosemClassId.ExtendedRegister:
                case CosemClassId.ProfileGeneric:
                    treePath = new List<byte[]> { cosemId.ToArray(), new byte[] { 0x00, 0x02 } };
                    break;
                default:
                    return ResultCode.UnsupportedCosemClass;
            }
            requestFile.Add(new Message() {
                TransactionId = new byte[] { transactionId++ },
                SetProcParameterRequest = new SetProcParameterRequest {
                    ServerId = device.ServerId,
                    TreePathAsBytes = treePath,
                    Tree = new Tree(register, registerInfo.CosemClass, 0x01) {
                        Childs = new List<Tree> { new Tree {
                            NameAsBytes = new byte[] { 0x00, 0x02 },
                            Value = ConvertWriteValue(registerInfo, value)
                        }
                        }
                    }
                }
            });
            requestFile.Add(new Message() {
                TransactionId = new byte[] { transactionId++ },
                CloseRequest = new CloseRequest()
            });

            await device.WriteAsync(SmlFile.Write(requestFile, true), token);
            // The first read comes 50 ms after sending, and this delay does not take the token;
            // the later 250 ms waits do.
            await Task.Delay(50);
            var file = await device.ReadAsync(token);
            if (file == null) {
                // Up to five further reads, 250 ms apart, so the whole wait for a reply is about
                // 1.3 seconds plus the read times.
                for (int i = 0; i < 5; i++) {
                    await Task.Delay(250, token);
                    file = await device.ReadAsync(token);
                    if (file != null) break;
                }
                if (file == null) {
                    return ResultCode.InvalidSmlFile;
                }
            }

            // Parse response
            var parsedMessages = SmlFile.Read(file);
            if (parsedMessages.Count != 3) {
                return null;
            }
            if (parsedMessages[1].AttentionResponse != null) {
                return (ResultCode)(ulong)parsedMessages[1].AttentionResponse.AttentionNo;
            }
            return null;
        }

        /// <summary>
        /// A string is sent as its UTF-8 bytes; any other value goes into the tree as it is.
        /// </summary>
        private static object ConvertWriteValue(RegisterInfo registerInfo, object value) {
            if (value is string) {
                return Encoding.UTF8.GetBytes(value as string);
            }
            return value;
        }

        /// <summary>
        /// Sole consumer of deviceRequests. It first searches for new devices, then loops until cts
        /// is cancelled. If no request arrives within 500 ms and the loop is not suspended, it
        /// reports Idle and runs discovery once DiscoveryPeriode has passed; otherwise it carries
        /// out the request and sets its FinshedEvent. Any exception that escapes the loop is
        /// logged, and the finally block disposes the master and sets stoppedEvent.
        /// </summary>
        private async Task CommunicationThread() {
            try {
                await this.DiscoverNewDevices(cts.Token);
                var checkDevicesStopwatch = Stopwatch.StartNew();
                // Counts idle discovery rounds: even rounds check known devices and odd rounds
                // search for new ones, except that every round searches while the list is empty.
                // Starting at 0 with devices known, the rounds go check, search, check, search.
                int deviceDiscoverMode = 0;
                bool suspendCommunication = false;
                while (!cts.IsCancellationRequested) {
                    DeviceRequest deviceRequest;
                    try {
                        // TryTake throws OperationCanceledException when cts is cancelled during
                        // the wait, which breaks out of the loop below.
                        if (!this.deviceRequests.TryTake(out deviceRequest, 500, cts.Token)) {
                            if (!suspendCommunication) {
                                OnStatusChanged(LocalMeterNetworkStatus.Idle);
                                // A zero period turns off idle discovery only while devices are
                                // known, because the getter reports 2 seconds for an empty list.
                                if (devices.Count > 0 && DiscoveryPeriode == TimeSpan.Zero) {
                                    continue;
                                }
                                if (checkDevicesStopwatch.Elapsed >= this.DiscoveryPeriode) {
                                    if ((deviceDiscoverMode % 2) == 1 || devices.Count == 0) {
                                        await DiscoverNewDevices(cts.Token);
                                    }
                                    else {
                                        await DiscoverDisconnectedDevices(cts.Token);
                                    }
                                    deviceDiscoverMode++;
                                    checkDevicesStopwatch.Restart();
                                }
                                continue;
                            }
                        }
                    }
                    catch (OperationCanceledException) {
                        this.logger.LogInfo("OperationCanceledException");
                        break;
                    }
                    // Also reached after a timed-out TryTake while suspended, with deviceRequest
                    // null; the null-conditional calls keep that case from throwing, and idle
                    // discovery is skipped.
                    if (suspendCommunication && deviceRequest?.Type != DeviceRequestType.Resume) {
                        this.logger.LogInfo("suspendCommunication");
                        deviceRequest?.FinshedEvent.Set();
                        continue;
                    }

                    this.OnStatusChanged(LocalMeterNetworkStatus.DeviceCommunication);
                    // The linked token lets either the requester or Stop cancel the work; a
                    // request already cancelled when taken is completed without touching the
                    // device.
                    using var requestCts = CancellationTokenSource.CreateLinkedTokenSource(deviceRequest.CancellationToken, cts.Token);
                    var requestCtsToken = requestCts.Token;
                    if (requestCtsToken.IsCancellationRequested) {
                        deviceRequest.FinshedEvent.Set();
                        continue;
                    }
                    if (deviceRequest.Type == DeviceRequestType.DiscoverDevices) {
                        // Discovery uses only the loop's token, so cancelling the request's own
                        // token does not interrupt it.
                        await this.DiscoverNewDevices(cts.Token);
                        await this.DiscoverDisconnectedDevices(cts.Token);
                        checkDevicesStopwatch.Restart();
                        deviceRequest.FinshedEvent.Set();
                        continue;
                    }
                    if (deviceRequest.Type == DeviceRequestType.Suspend) {
                        suspendCommunication = true;
                        deviceRequest.ActionResult = true;
                        deviceRequest.FinshedEvent.Set();
                        continue;
                    }
                    if (deviceRequest.Type == DeviceRequestType.Resume) {
                        suspendCommunication = false;
                        deviceRequest.ActionResult = true;
                        deviceRequest.FinshedEvent.Set();
                        continue;
                    }
                    if (enableReadInSingleRequestFile && deviceRequest.Values.Count > 1 && deviceRequest.Type == DeviceRequestType.Read) {
                        try {
                            var registers = deviceRequest.Values.Select(value => value.Register).ToArray();
                            var values = await this.ReadRegisters(deviceRequest.Device, registers, requestCtsToken);
                            for (int i = 0; i < deviceRequest.Values.Count; i++) {
                                // Copies results by position. A single ResultCode reply, such as
                                // NotConnected, goes to every value, and values beyond the reply's
                                // length get Error. With three registers and the reply [v1, v2],
                                // the values become v1, v2 and Error.
                                deviceRequest.Values[i].Value = values.Length == 1 && values[0] is ResultCode ? values[0] : i < values.Length ? values[i] : ResultCode.Error;
                            }
                        }
                        catch (Exception ex) {
                            if (ex is AggregateException) {
                                System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + ex.ToString());
                                var aex = ex as AggregateException;
                                foreach (var iex in aex.InnerExceptions) {
                                    System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + iex.Message);
                                }
                            }
                            else {
                                System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + ex.ToString());
                            }
                            for (int i = 0; i < deviceRequest.Values.Count; i++) {
                                // Every value in the batch gets the same error text, because one
                                // exception fails the whole file.
                                deviceRequest.Values[i].Value = "Error: " + ex.Message;
                            }
                            // The first exception is stored as it is; later ones are merged into
                            // one flat AggregateException, and an earlier aggregate is unpacked
                            // rather than nested.
                            if (deviceRequest.Exception == null) {
                                deviceRequest.Exception = ex;
                            }
                            else {
                                var exceptions = new List<Exception>();
                                if (deviceRequest.Exception is AggregateException) {
                                    exceptions.AddRange((deviceRequest.Exception as AggregateException).InnerExceptions);
                                }
                                else {
                                    exceptions.Add(deviceRequest.Exception);
                                }
                                exceptions.Add(ex);
                                deviceRequest.Exception = new AggregateException(exceptions);
                            }
                        }
                    }
                    else if (deviceRequest.Type == DeviceRequestType.Action) {
                        try {
                            // Action requests run caller code on the device inside the loop, so
                            // that code has the bus to itself until it finishes.
                            deviceRequest.ActionResult = await deviceRequest.Action(deviceRequest.Device);
                        }
                        catch (Exception ex) {
                            deviceRequest.Exception = ex;
                        }
                    }
                    else {
                        // The other types run value by value; a failure on one value records its
                        // error and moves on to the next, so one bad register does not block the
                        // rest.
                        foreach (var value in deviceRequest.Values) {
                            try {
                                switch (deviceRequest.Type) {
                                    case DeviceRequestType.Read:
                                        value.Value = await this.ReadRegister(deviceRequest.Device, value.Register, requestCtsToken);
                                        break;
                                    case DeviceRequestType.Write:
                                        value.Value = await this.WriteRegister(deviceRequest.Device, value.Register, value.Value, requestCtsToken);
                                        // A successful write to ResetDevice completes the request
                                        // and returns from the loop, which ends communication; the
                                        // finally block still disposes the master and sets
                                        // stoppedEvent.
                                        if (value.Register == RegisterIds.ResetDevice && (value.Value is ResultCode) && (ResultCode)value.Value == ResultCode.Ok) {
                                            deviceRequest.FinshedEvent.Set();
                                            return;
                                        }
                                        break;
                                    case DeviceRequestType.Connect:
                                        using (var ctsTimeout = new CancellationTokenSource(ConnectTimeout))
                                        using (var ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(requestCtsToken, ctsTimeout.Token)) {
                                            // The connect parameters travel in the value slot and
                                            // are replaced by InternalConnect's result.
                                            value.Value = await deviceRequest.Device.InternalConnect(value.Value as ConnectParams, ctsLinked.Token);
                                        }
                                        // A successful connect restarts the discovery timer, which
                                        // puts off the next idle discovery round by a full period.
                                        if ((bool)value.Value) {
                                            checkDevicesStopwatch.Restart();
                                        }
                                        break;
                                    case DeviceRequestType.Disconnect:
                                        await deviceRequest.Device.InternalDisconnect();
                                        break;
                                }
                            }
                            catch (Exception ex) {
                                if (ex is AggregateException) {
                                    System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + ex.ToString());
                                    var aex = ex as AggregateException;
                                    foreach (var iex in aex.InnerExceptions) {
                                        System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + iex.Message);
                                    }
                                }
                                else {
                                    System.Diagnostics.Trace.WriteLine(deviceRequest.Device.Ident + " - Exception: " + ex.ToString());
                                }
                                value.Value = "Error: " + ex.Message;
                                if (deviceRequest.Exception == null) {
                                    deviceRequest.Exception = ex;
                                }
                                else {
                                    var exceptions = new List<Exception>();
                                    if (deviceRequest.Exception is AggregateException) {
                                        exceptions.AddRange((deviceRequest.Exception as AggregateException).InnerExceptions);
                                    }
                                    else {
                                        exceptions.Add(deviceRequest.Exception);
                                    }
                                    exceptions.Add(ex);
                                    deviceRequest.Exception = new AggregateException(exceptions);
                                }
                            }
                        }
                    }
                    // Set only after all values are filled in, so the waiting caller sees complete
                    // results and any stored exception.
                    deviceRequest.FinshedEvent.Set();
                    deviceRequest = null;
                }
            }
            catch (Exception ex) {
                logger.LogError("Unexpected exception: " + ex.Message);
            }
            finally {
                // Disposing the master here ends its use, and setting stoppedEvent releases Stop's
                // final wait.
                try {
                    master?.Dispose();
                    master = null;
                    this.stoppedEvent.Set();
                }
                catch { }
            }
        }

        /// <summary>
        /// Searches up to four times, handing the master the devices found so far. After each pass,
        /// entries that share an HDLC address with an earlier entry are removed, and the search
        /// stops early once a pass leaves no duplicates. Afterwards only entries whose address is
        /// not already in devices become BaseMeterDevice objects through OnDeviceDiscovered.
        /// </summary>
        private async Task DiscoverNewDevices(CancellationToken token) {
            this.OnStatusChanged(LocalMeterNetworkStatus.DiscoverNewDevices);

            this.logger.LogInfo("Discover new devices");
            var discoveredDevices = new List<DeviceInfo>(this.devices.Select(d => d.DeviceInfo));
            for (int i = 0; i < 4 && !token.IsCancellationRequested; i++) {
                discoveredDevices.AddRange(await this.master.DiscoverNewDevices(discoveredDevices, token));
                // For each address, Skip(1) picks every entry after the first; for example,
                // addresses [5, 7, 5] mark the second 5 for removal, and another pass follows.
                var duplicateDevices = discoveredDevices.GroupBy(d => d.HdlcAddress).SelectMany(grp => grp.Skip(1)).ToArray();
                if (duplicateDevices.Length == 0) {
                    break;
                }
                foreach (var device in duplicateDevices) {
                    Trace.WriteLine("Duplicate address: " + BitConverter.ToString(device.Ident));
                    discoveredDevices.Remove(device);
                }
            }
            // Throws if cancelled during the search, so no devices are added and no events are
            // raised from a partial result.
            token.ThrowIfCancellationRequested();

            foreach (var device in discoveredDevices) {
                if (devices.Count > 0 && devices.Any(d => d.DeviceInfo.HdlcAddress == device.HdlcAddress)) {
                    continue;
                }
                this.logger.LogInfo("New device: {0}, {1}", device.HdlcAddress, device.Ident);
                this.OnDeviceDiscovered(device);
            }

            this.OnStatusChanged(LocalMeterNetworkStatus.Idle);
            DeviceDiscoverFinished?.Invoke();
        }

        /// <summary>
        /// Asks the master which known devices still answer and drops each device whose address is
        /// missing from that answer, raising DeviceDisappeared for it. With no known devices, it
        /// only reports status and raises DeviceDiscoverFinished.
        /// </summary>
        private async Task DiscoverDisconnectedDevices(CancellationToken token) {
            this.OnStatusChanged(LocalMeterNetworkStatus.DiscoverDisconnectedDevices);

            this.logger.LogInfo("Discover disconnected devices");
            if (devices.Count > 0) {
                var availableDevices = await this.master.DiscoverDisconnectedDevices(devices.Select(d => d.DeviceInfo), token);
                // Iterates over a copy because OnDeviceDisappeared and the Remove below both
                // change devices.
                foreach (var device in this.devices.ToList()) {
                    if (availableDevices.Any(d => d.HdlcAddress == device.DeviceInfo.HdlcAddress)) {
                        continue;
                    }
                    this.logger.LogInfo("Disconnected device: {0}, {1}", device.DeviceInfo.HdlcAddress, device.Ident);
                    OnDeviceDisappeared(device.DeviceInfo);
                    devices.Remove(device);
                }
            }

            this.OnStatusChanged(LocalMeterNetworkStatus.Idle);
            DeviceDiscoverFinished?.Invoke();
        }

        /// <summary>
        /// Gives the device its own HDLC client stream on the master, marks it online and
        /// subscribes to its requests before adding it, so DeviceDiscovered handlers get a usable
        /// device. Any exception, including one thrown by a handler, is swallowed; if it happens
        /// before Add, the device is not tracked.
        /// </summary>
        private void OnDeviceDiscovered(DeviceInfo device) {
            BaseMeterDevice baseMeterDevice = null;
            try {
                baseMeterDevice = new BaseMeterDevice(device);
                baseMeterDevice.HdlcClientStream = master.CreateClient(device.HdlcAddress);
                baseMeterDevice.Online = true;
                baseMeterDevice.NewDeviceRequest += OnNewDeviceRequest;
                devices.Add(baseMeterDevice);
                DeviceDiscovered?.Invoke(baseMeterDevice);
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Device requests go into the shared queue and run in order with all the others.
        /// </summary>
        private void OnNewDeviceRequest(object sender, DeviceRequest deviceRequest) {
            deviceRequests.Add(deviceRequest);
        }

        /// <summary>
        /// Finds the device by HDLC address and unsubscribes, so it can no longer queue requests
        /// here, then raises DeviceDisappeared once it is off the list.
        /// </summary>
        private void OnDeviceDisappeared(DeviceInfo device) {
            var baseMeterDevice = devices.FirstOrDefault(d => d.DeviceInfo.HdlcAddress == device.HdlcAddress);
            if (baseMeterDevice == null) {
                return;
            }
            baseMeterDevice.NewDeviceRequest -= OnNewDeviceRequest;
            baseMeterDevice.Online = false;
            this.devices.Remove(baseMeterDevice);
            DeviceDisappeared?.Invoke(baseMeterDevice);
        }

        /// <summary>
        /// Drops repeats, so the loop's frequent Idle reports reach listeners only when the status
        /// changes.
        /// </summary>
        protected virtual void OnStatusChanged(LocalMeterNetworkStatus status) {
            if (currentStatus == status) {
                return;
            }
            currentStatus = status;
            StatusChanged?.Invoke(status);
        }
    }

}
