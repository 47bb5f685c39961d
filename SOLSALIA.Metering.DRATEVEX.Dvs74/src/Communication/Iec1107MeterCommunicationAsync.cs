/*
 * Reads and writes a meter over a byte stream using a sign-on and framed exchange. It sends a
 * "/?address!" request, reads the ident line, picks a baud rate and mode from it, and may log in
 * with a scrambled password. After that it exchanges SOH/STX/ETX frames ending in a block check
 * byte to read values, lists and profiles and to write values. Public calls go through EnterModeC,
 * which returns at once while modeC is set, so one session serves many calls until ExitModeC sends
 * the break frame. Every send fills the shared sendBuffer and sendLength, which the receive loops
 * compare against to drop an echo of the request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SOLSALIA.Common.Utils.Log;
using SOLSALIA.Metering.Base;

namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public class Iec1107MeterCommunicationAsync
    {
        /// <summary>
        /// Control bytes that mark frame starts and ends and the one-byte acknowledgements seen in
        /// this exchange.
        /// </summary>
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        private readonly IIec1107DeviceSpecifica deviceSpecifica;
        private readonly IMeterCommStreamAsync stream;
        private readonly ILogger logger;

        /// <summary>
        /// currentAddress is the address the open session was made for, and modeC tells EnterModeC
        /// and ExitModeC whether that session is live.
        /// </summary>
        private string currentAddress;
        private bool modeC;

        /// <summary>
        /// Holds the ident line while ReceiveIdent collects it, one byte at a time from '/' up to
        /// CR LF; an ident longer than 256 bytes is rejected.
        /// </summary>
        private readonly byte[] recvBuffer = new byte[256];
        private int recvLength;

        /// <summary>
        /// Keeps the last bytes sent, and sendLength their count, so IsEcho can tell an echoed
        /// request from a real reply; each send overwrites both.
        /// </summary>
        private readonly byte[] sendBuffer = new byte[1024];
        private int sendLength;

        /// <summary>
        /// Starts at zero, so the first SetBaudrate call with any nonzero rate reconfigures the
        /// stream.
        /// </summary>
        private int currentBaudrate;
        private string lastReceivedIdent;
        public string LastReceivedIdent {
            get { return lastReceivedIdent; }
            // Cuts the stored ident at its first CR, so "/ABC5xyz\r\n" is kept as "/ABC5xyz"; a CR
            // at index 0 or no CR leaves the text unchanged.
            private set {
                lastReceivedIdent = value;
                if (!string.IsNullOrWhiteSpace(lastReceivedIdent)) {
                    var firstLineBreak = lastReceivedIdent.IndexOf('\r');
                    if (firstLineBreak > 0) {
                        lastReceivedIdent = lastReceivedIdent.Substring(0, firstLineBreak);
                    }
                }
            }
        }

        /// <summary>
        /// Set once ReceiveIdent sees a first byte of 175, and from then on Read masks bit 7 off
        /// every byte and Write sets it by parity.
        /// </summary>
        private bool convertParity;
        private bool opticalPort;
        /// <summary>
        /// Lets ReadIdent send the one-time break at the data rate only on its first call in this
        /// instance's life.
        /// </summary>
        private bool initialModeCExit;

        private string readPassword = string.Empty;
        private string writePassword = string.Empty;
        /// <summary>
        /// Gives the random back-off delays that EnterModeC and ReceiveIdent use on the optical
        /// port.
        /// </summary>
        private System.Random random = new System.Random(Environment.TickCount);

        public Iec1107MeterCommunicationAsync(IMeterCommStreamAsync stream, IIec1107DeviceSpecifica deviceSpecifica, bool opticalPort, ILogger logger)
        {
            // The stream and device settings are required, but logger may be null because every
            // log call goes through "?.".
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (deviceSpecifica == null)
            {
                throw new ArgumentNullException("deviceSpecifica");
            }

            this.logger = logger;
            this.stream = stream;
            this.deviceSpecifica = deviceSpecifica;
            this.opticalPort = opticalPort;
        }

        /// <summary>
        /// Opens a session with an empty address and no passwords.
        /// </summary>
        public async Task OpenModeC(CancellationToken token)
        {
            await OpenModeC(string.Empty, string.Empty, string.Empty, token);
        }

        public async Task OpenModeC(string deviceAddress, string readPassword, string writePassword, CancellationToken token)
        {
            // A different address needs the current session closed first, because EnterModeC would
            // otherwise see modeC still set and keep talking to the old device. The first call
            // compares null with the new address, and ExitModeC does nothing then because modeC is
            // false.
            if (currentAddress != deviceAddress)
            {
                await ExitModeC(token);
            }

            // Null passwords become empty, and EnterModeC skips the login when readPassword is
            // empty.
            this.readPassword = readPassword ?? string.Empty;
            this.writePassword = writePassword ?? string.Empty;
            currentAddress = deviceAddress;
            await EnterModeC(token);
        }

        /// <summary>
        /// Sends an R1 read for one value and returns the text between the first '(' and the first
        /// '*' or ')'.
        /// </summary>
        public async Task<string> ReadParam(string param, CancellationToken token)
        {
            // Up to three tries, each repeated only after a read timeout; the third timeout is
            // rethrown to the caller.
            for (var i=0; i<3;i++)
            {
                // Does nothing when the session is already open, and otherwise signs on again
                // before the request.
                await EnterModeC(token);

                await SendFrameRequest("R1", param + "()", token);

                var data = new MemoryStream();
                try
                {
                    var ret = await ReceiveFrameStx(data, deviceSpecifica.DefaultTimeout, token);
                    // A NAK, a block-end frame or a bad check byte ends the call with null at
                    // once, with no retry.
                    if (ret != ReceiveResult.Ok)
                    {
                        logger?.Debug("ReceiveFrame failed");
                        return null;
                    }
                }
                catch (TimeoutException)
                {
                    if (i == 2)
                    {
                        throw;
                    }
                    continue;
                }


                var str = Encoding.UTF8.GetString(data.ToArray());

                if (string.IsNullOrEmpty(str))
                {
                    return string.Empty;
                }

                // For a reply "1.8.0(001234.5*kWh)", p1 points just past '(' and p2 at the '5'
                // before '*', giving "001234.5". With neither '(' nor '*' nor ')', p1 is 0 and p2
                // is -2, so the method returns an empty string.
                var p1 = str.IndexOf('(') + 1;
                var p2 = str.IndexOfAny(new[] { '*', ')' }) - 1;
                if ((p2 - p1) < 0)
                {
                    return string.Empty;
                }

                return str.Substring(p1, p2 - p1 + 1);
            }

            return null;
        }

        /// <summary>
        /// Reads a whole data list without entering mode C: it closes any session, signs on at the
        /// start rate and reads the single STX to ETX block that follows.
        /// </summary>
        public async Task<MemoryStream> ReadList(string deviceAddress, string listIdent, bool immediateDataReading, CancellationToken token)
        {
            await ExitModeC(token);
            await SetBaudrate(deviceSpecifica.StartBaudrate, token);

            await Task.Delay(10, token);

            string address;
            // With listIdent "2" and address "123" the request is "/2123!", and without a list
            // ident it is "/?123!"; a null address adds nothing.
            if (!string.IsNullOrEmpty(listIdent))
            {
                address = '/' + listIdent + (deviceAddress ?? string.Empty) + '!';
            }
            else
            {
                address = "/?" + (deviceAddress ?? string.Empty) + '!';
            }

            logger?.Debug("Sending request: {0}", address);

            await Send(address + "\r\n", token);

            var data = new MemoryStream();
            // The returned stream is rewound to position 0; a timeout, read error or bad check
            // byte yields null.
            if (await ReceiveListData(data, token))
            {
                data.Position = 0;
                return data;
            }

            return null;
        }

        /// <summary>
        /// The write frame is built by the device settings from the id, the value and the write
        /// password, and only an ACK counts as success.
        /// </summary>
        public async Task<bool> WriteParameter(string parameterId, string parameterValue, CancellationToken token)
        {
            await EnterModeC(token);
            await SendFrameRequest(deviceSpecifica.CreateWriteCommand(parameterId, parameterValue, writePassword), token);
            if (await WaitForAck(deviceSpecifica.DefaultTimeout, token))
            {
                return true;
            }

            return false;
        }

        public async Task<bool> Execute(string parameterId, string parameterValue, CancellationToken token)
        {
            await EnterModeC(token);
            // Sent through the single-argument SendFrameRequest, so the STX is inside the command
            // text. Id "X" with value "1" becomes SOH "E2" STX "X(1)" ETX followed by the check
            // byte.
            await SendFrameRequest("E2" + (char)0x02 + parameterId + '(' + parameterValue + ')', token);

            if (await WaitForAck(deviceSpecifica.DefaultTimeout, token))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the meter clock with the command text the device settings build, and succeeds only
        /// on an ACK.
        /// </summary>
        public async Task<bool> WriteDateTime(string deviceAddress, CancellationToken token)
        {
            await EnterModeC(token);
            await SendFrameRequest(deviceSpecifica.CreateWriteDateTimeCommand(writePassword), token);
            return await WaitForAck(deviceSpecifica.DefaultTimeout, token);
        }

        /// <summary>
        /// Any failure of the break exchange, cancellation included, is logged and not rethrown, so
        /// closing never throws from here.
        /// </summary>
        public async Task Close(CancellationToken token)
        {
            try
            {
                await ExitModeC(token);
            }
            catch (Exception e)
            {
                logger?.Error("Exit Mode C failed", e);
            }
        }

        /// <summary>
        /// Chooses the R6 block read or the R5 single read from the device flag, and passes the
        /// channels as "(a)(b)" suffix text.
        /// </summary>
        public async Task<MemoryStream> ReadProfile(string profile, DateTime start, DateTime end, string[] channels, CancellationToken token)
        {
            await EnterModeC(token);
            if (deviceSpecifica.ReadBlockProfile)
            {
                return await this.ReadProfileBlocks(profile, start, end, ConcatProfileChannels(channels), token);
            }

            return await this.ReadProfileNoBlocks(profile, start, end, ConcatProfileChannels(channels), token);
        }

        /// <summary>
        /// Sends the sign-on request at the start rate and returns the ident line the meter answers
        /// with.
        /// </summary>
        private async Task<string> ReadIdent(string deviceAddress, string listIdent, CancellationToken token)
        {
            // On the first call the stream is switched to the data rate and a break frame is sent.
            // After 100 ms the input is cleared, so a meter still in a session from before is
            // dropped back to sign-on.
            if (!initialModeCExit)
            {
                await SetBaudrate(deviceSpecifica.DataBaudrate, token);
                await SendModeCExit(token);
                await Task.Delay(100, token);
                stream.DiscardInBuffer();
                initialModeCExit = true;
            }

            await SetBaudrate(deviceSpecifica.StartBaudrate, token);

            // On the wired port there is a 50 ms pause after the rate change before the request is
            // sent.
            if (!opticalPort)
            {
                await Task.Delay(50, token);
            }

            string address;
            if (!string.IsNullOrEmpty(listIdent))
            {
                address = '/' + listIdent + (deviceAddress ?? string.Empty) + '!';
            }
            else
            {
                address = "/?" + (deviceAddress ?? string.Empty) + '!';
            }

            logger?.Debug("Sending request: {0}", address);

            await Send(address + "\r\n", token);
            return await ReceiveIdent(token);
        }

        /// <summary>
        /// For ["1.8.0", "2.8.0"] this returns "(1.8.0)(2.8.0)"; null or an empty array gives "".
        /// </summary>
        private static string ConcatProfileChannels(string[] channels)
        {
            if (channels == null || channels.Length == 0)
            {
                return string.Empty;
            }

            var profilePrefix = new StringBuilder();
            foreach (var channel in channels)
            {
                profilePrefix.Append("(" + channel + ")");
            }

            return profilePrefix.ToString();
        }

        /// <summary>
        /// Reads a profile as a series of blocks that end in EOT, up to a last one that ends in
        /// ETX. Each good block is ACKed and a CR LF is added after it in the shared stream.
        /// </summary>
        private async Task<MemoryStream> ReadProfileBlocks(string profile, DateTime start, DateTime end, string channels, CancellationToken token)
        {
            // Each time is ten digits (two each for year, month, day, hour and minute), and
            // DateTime.MinValue or MaxValue leaves its field empty. For profile "P.01", both
            // bounds open, block size 10 and one channel, this gives "P.01(;;10)(1.5.0)".
            var requestParams = string.Format("{0}({1};{2};{3}){4}", profile, start == DateTime.MinValue ? string.Empty : start.ToString("yyMMddHHmm"), end == DateTime.MaxValue ? string.Empty : end.ToString("yyMMddHHmm"), deviceSpecifica.BlockSize, channels);

            await SendFrameRequest("R6", requestParams, token);

            var data = new MemoryStream();
            var block = 0;
            while (true)
            {
                // Every block is appended to the same data stream, and the loop only ends on an
                // ETX-closed frame, a timeout or cancellation.
                var ret = await ReceiveFrameStx(data, deviceSpecifica.ProfileBlockTimeout, token);
                switch (ret)
                {
                    case ReceiveResult.Ok:
                        data.Position = 0;
                        return data;
                    case ReceiveResult.BlockOk:
                        block++;
                        await SendAck(token);
                        data.WriteByte(0x0d);
                        data.WriteByte(0x0a);
                        break;
                    // A bad first block is handled by sending the whole request again, while a bad
                    // later block gets a NAK so the meter can repeat that block.
                    case ReceiveResult.BccError:
                        if (block == 0)
                        {
                            await SendFrameRequest("R6", requestParams, token);
                        }
                        else
                        {
                            await SendNak(token);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a profile as a single R5 frame, sending the request again for as long as the reply
        /// fails its check byte.
        /// </summary>
        private async Task<MemoryStream> ReadProfileNoBlocks(string profile, DateTime start, DateTime end, string channels, CancellationToken token)
        {
            // Same time fields as the block read but without a block size, for example
            // "P.01(;)(1.5.0)" for open bounds and one channel.
            var requestParams = string.Format("{0}({1};{2}){3}", profile, start == DateTime.MinValue ? string.Empty : start.ToString("yyMMddHHmm"), end == DateTime.MaxValue ? string.Empty : end.ToString("yyMMddHHmm"), channels);

            await SendFrameRequest("R5", requestParams, token);

            var data = new MemoryStream();
            while (true)
            {
                var ret = await ReceiveFrameStx(data, deviceSpecifica.DefaultTimeout, token);
                switch (ret)
                {
                    case ReceiveResult.Ok:
                        data.Position = 0;
                        return data;
                    case ReceiveResult.BccError:
                        await SendFrameRequest("R5", requestParams, token);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the six-byte reply to the ident: ACK, '0', the baud mode byte, '0' plus the mode
        /// number, then CR LF. Mode 1 gives the character '1' (48 + 1).
        /// </summary>
        private async Task SendModeSelection(BaudMode baudMode, byte mode, CancellationToken token)
        {
            logger?.Debug("Send ACK-Frame: {0}, {1}", baudMode, mode);

            sendBuffer[0] = ACK;
            sendBuffer[1] = 48;
            sendBuffer[2] = (byte)baudMode;
            sendBuffer[3] = (byte)(48 + mode);
            sendBuffer[4] = 13;
            sendBuffer[5] = 10;
            sendLength = 6;

            await Write(sendBuffer, 0, sendLength, token);
            stream.Flush();
        }

        /// <summary>
        /// Collects bytes from the first '/' up to CR LF and returns that line, skipping it when it
        /// matches the request just sent.
        /// </summary>
        private async Task<string> ReceiveIdent(CancellationToken token)
        {
            recvLength = 0;
            var buffer = new byte[256];

            while (true)
            {
                // The optical port waits only 350 ms per read, so a silent meter soon leads to
                // another sign-on try in EnterModeC.
                var count = await Read(buffer, 0, buffer.Length, opticalPort ? TimeSpan.FromMilliseconds(350) : deviceSpecifica.DefaultTimeout, token);
                for (var bufferPos = 0; bufferPos < count; bufferPos++)
                {
                    // A first byte of 175 is taken as 7-bit data with a parity bit, and 175 & 0x7F
                    // gives 47, the '/' the loop then looks for. The whole chunk is masked here,
                    // and later reads are masked in Read because the flag stays set.
                    if (bufferPos == 0 && buffer[0] == 175)
                    {
                        convertParity = true;
                        logger?.Info("Detected 7-even data stream");

                        for (var i = 0; i < count; i++)
                        {
                            buffer[i] = (byte)(buffer[i] & 0x7F);
                        }
                    }

                    var c = buffer[bufferPos];

                    // On the optical port, a reply that does not begin with '/' is dropped after a
                    // random 20 to 110 ms wait. The resulting TimeoutException makes EnterModeC
                    // try again.
                    if (opticalPort && recvLength == 0 && c != '/')
                    {
                        await Task.Delay(random.Next(20, 110), token);

                        stream.DiscardInBuffer();
                        throw new TimeoutException();
                    }

                    // Bytes before the first '/' are ignored, and a later '/' starts the line
                    // over.
                    if (recvLength != 0 || c == '/')
                    {
                        if (c == '/')
                        {
                            recvLength = 0;
                        }

                        if (recvLength >= recvBuffer.Length)
                        {
                            stream.DiscardInBuffer();
                            throw new InvalidDataException("Device ident exceeds receive buffer length");
                        }

                        recvBuffer[recvLength++] = c;

                        // The CR LF check needs more than two bytes, so the shortest line accepted
                        // is three bytes, such as "/A\r\n". An echo of "/?!\r\n" matches
                        // sendBuffer and is thrown away so the real ident can follow.
                        if (recvLength > 2 && recvBuffer[recvLength - 2] == 13 && recvBuffer[recvLength - 1] == 10)
                        {
                            if (IsEcho())
                            {
                                recvLength = 0;
                            }
                            else
                            {
                                LastReceivedIdent = Encoding.ASCII.GetString(recvBuffer, 0, recvLength);
                                return LastReceivedIdent;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits for STX, gathers bytes up to ETX while feeding the check sum, and copies the
        /// payload to targetStream only if the next byte matches the sum. No echo check is made
        /// here.
        /// </summary>
        private async Task<bool> ReceiveListData(Stream targetStream, CancellationToken token)
        {
            BccCalculator bccCalc = new BccCalculator();
            var state = ReadState.Unknown;
            var data = new MemoryStream();

            try
            {
                var buffer = new byte[256];
                while (true)
                {
                    var count = await Read(buffer, 0, buffer.Length, deviceSpecifica.DefaultTimeout, token);
                    for (var bufferPos = 0; bufferPos < count; bufferPos++)
                    {
                        var b = buffer[bufferPos];
                        switch (state)
                        {
                            case ReadState.Unknown:
                                if (b == STX)
                                {
                                    state = ReadState.StxReceived;
                                    bccCalc.Reset();
                                }
                                break;

                            case ReadState.StxReceived:
                                // The check sum covers the payload and the ETX, but not the STX,
                                // because Reset runs when STX is seen.
                                bccCalc.Add(b);
                                if (b == ETX)
                                {
                                    state = ReadState.EtxReceived;
                                }
                                else
                                {
                                    data.WriteByte(b);
                                }
                                break;

                            case ReadState.EtxReceived:
                                if (bccCalc.BCC == b)
                                {
                                    data.Position = 0;
                                    data.CopyTo(targetStream);
                                    return true;
                                }
                                return false;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            catch (TimeoutException e)
            {
                logger?.Debug(e.Message);
                return false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Debug(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Compares the received line with the last bytes sent over their common length. Any
        /// mismatch means a real reply, and an empty buffer on either side counts as an echo.
        /// </summary>
        private bool IsEcho()
        {
            for (var i = 0; i < Math.Min(recvLength, sendLength); i++)
            {
                if (recvBuffer[i] != sendBuffer[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks whether a framed payload, which holds the bytes between STX and ETX, repeats the
        /// parameter part of the last request sent.
        /// </summary>
        private bool IsEcho(MemoryStream data)
        {
            // A payload longer than the request minus its check byte cannot be an echo.
            if ((sendLength - 1) < data.Length)
            {
                return false;
            }

            var buffer = data.GetBuffer();
            // Walks backwards from the last payload byte. sendLength - 3 is the last parameter
            // byte, because ETX and the check byte come after it. The first payload byte is never
            // compared, and an empty payload counts as an echo.
            for (var i = 1; i < data.Length; i++)
            {
                if (buffer[data.Length - i] != sendBuffer[sendLength - 2 - i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true only for an ACK before any frame. A NAK, an error frame, a bad check byte,
        /// a timeout or another read error gives false, while cancellation is rethrown.
        /// </summary>
        private async Task<bool> WaitForAck(TimeSpan readTimeout, CancellationToken token)
        {
            var bccCalc = new BccCalculator();
            var state = ReadState.Unknown;
            var data = new MemoryStream();

            try
            {
                var buffer = new byte[256];
                while (true)
                {
                    var count = await Read(buffer, 0, buffer.Length, readTimeout, token);
                    for (var bufferPos = 0; bufferPos < count; bufferPos++)
                    {
                        var b = buffer[bufferPos];
                        switch (state)
                        {
                            // Both SOH and STX start gathering a framed reply, and the ACK and NAK
                            // tests also run on that same byte.
                            case ReadState.Unknown:
                                if (b == STX)
                                {
                                    state = ReadState.StxReceived;
                                    bccCalc.Reset();
                                }
                                else if (b == SOH)
                                {
                                    state = ReadState.StxReceived;
                                    bccCalc.Reset();
                                }

                                if (b == ACK)
                                {
                                    logger?.Debug("ACK received");
                                    return true;
                                }
                                if (b == NAK)
                                {
                                    logger?.Debug("NAK received");
                                    return false;
                                }
                                break;

                            case ReadState.StxReceived:
                                if (b == STX)
                                {
                                    bccCalc.Reset();
                                    data.SetLength(0);
                                }
                                else
                                {
                                    bccCalc.Add(b);
                                    if (b == ETX)
                                    {
                                        state = ReadState.EtxReceived;
                                    }
                                    else
                                    {
                                        data.WriteByte(b);
                                    }
                                }
                                break;

                            // An echo of the request is dropped and the wait goes on. Any other
                            // frame is an error reply, whether or not its check byte matches.
                            case ReadState.EtxReceived:
                                if (IsEcho(data))
                                {
                                    logger?.Debug("Echo received: " + Encoding.ASCII.GetString(data.ToArray()));
                                    data.SetLength(0);
                                    state = ReadState.Unknown;
                                }
                                else
                                {
                                    if (bccCalc.BCC == b)
                                    {
                                        logger?.Debug("Error-Message received: " + Encoding.ASCII.GetString(data.ToArray()));
                                        return false;
                                    }

                                    logger?.Debug("BCC error");
                                    return false;
                                }
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            catch (TimeoutException e)
            {
                logger?.Debug(e.Message);
                return false;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Debug(e.Message);
                return false;
            }
        }


        /// <summary>
        /// Opens the session: it retries the sign-on until an ident arrives, selects the baud rate
        /// from the ident, switches to it, reads the meter's SOH frame and, if a read password is
        /// set, logs in with P1.
        /// </summary>
        private async Task EnterModeC(CancellationToken token)
        {
            if (modeC)
            {
                return;
            }
            Exception lastException = null;
            LastReceivedIdent = null;
            // The optical port gets 50 tries, and on it every tenth try, starting with the first,
            // waits a random 200 to 300 ms and clears the input.
            var retryCount = opticalPort ? 50 : deviceSpecifica.ReadIdentRetryCount;
            for (var i = 0; i < retryCount; i++)
            {
                if (this.opticalPort && (i % 10) == 0)
                {
                    await Task.Delay(random.Next(200, 300), token);

                    stream.DiscardInBuffer();
                }

                // Each try has its own deadline, 1750 ms on the optical port, linked with the
                // caller's token.
                using var timeoutCts = new CancellationTokenSource(opticalPort ? TimeSpan.FromMilliseconds(1750) : deviceSpecifica.DefaultTimeout);
                try
                {
                    Trace.WriteLine("ReadIdent... ");
                    using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token);
                    LastReceivedIdent = await ReadIdent(currentAddress, null, combinedTokenSource.Token);
                    Trace.WriteLine("ReadIdent Finished");
                    if (LastReceivedIdent != null)
                    {
                        Trace.WriteLine("ReadIdent Finished: " + lastReceivedIdent);
                        break;
                    }
                }
                catch (TimeoutException)
                {
                    Trace.WriteLine("TimeoutException... repeate");
                }
                catch (OperationCanceledException)
                {
                    // A cancellation caused by this try's own deadline moves on to the next try,
                    // but one caused by the caller's token ends the whole loop.
                    if (timeoutCts.IsCancellationRequested)
                    {
                        Trace.WriteLine("Timeout... repeate");
                        continue;
                    }

                    Trace.WriteLine("Timeout... stop");
                    throw;
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Timeout... " + e.Message);
                    lastException = e;
                    logger?.Warn(e.Message);
                }
            }

            // If every try fails, the last error that was neither a timeout nor a cancellation is
            // rethrown, and otherwise a general failure is raised.
            if (LastReceivedIdent == null)
            {
                if (lastException != null)
                {
                    throw lastException;
                }

                throw new Exception("Mode C failed: no device ident received");
            }

            logger?.Debug("Received ident: {0}", LastReceivedIdent);

            // The fifth character of the ident gives the baud mode, so an ident must have at least
            // five characters before its CR, or the indexing throws IndexOutOfRangeException.
            var baudMode = BaudModeHelper.ToBaudMode((byte)LastReceivedIdent[4], 0);
            await SendModeSelection(baudMode, 1, token);
            await SetBaudrate(BaudModeHelper.ToBaudrate(baudMode), token);

            var data = new MemoryStream();
            // The frame read here decides whether a login follows. Its result flag is ignored, but
            // a timeout still propagates before modeC is set.
            await ReceiveFrameSoh(data, deviceSpecifica.DefaultTimeout, token);

            var str = Encoding.ASCII.GetString(data.ToArray());
            logger?.Debug("Received frame: " + str);

            // modeC is set before the login so that a rejected password makes ExitModeC actually
            // send the break frame.
            modeC = true;

            var passwordOperand = Encoding.ASCII.GetString(data.ToArray());
            // The operand is the text in parentheses that starts with a hex digit. Without such
            // text no login is tried, even when a read password is set.
            var m = Regex.Match(passwordOperand, @"\(([A-F0-9].*)\)");
            if (!m.Success)
            {
                return;
            }

            passwordOperand = m.Groups[1].Value;

            await Task.Delay(20, token);

            if (string.IsNullOrEmpty(readPassword))
            {
                return;
            }

            // The password is left-padded to six digits, so "123" is sent scrambled as "000123",
            // and a reply other than ACK closes the session and throws.
            await SendFrameRequest("P1", "(" + ReallinEncryptPassword(readPassword.PadLeft(6, '0'), passwordOperand) + ")", token);
            if (!await this.WaitForAck(deviceSpecifica.DefaultTimeout, token))
            {
                logger?.Debug("Password P1 wasn't accepted");
                await ExitModeC(token);
                throw new Exception("Password P1 wasn't accepted");
            }

            logger?.Debug("Password P1 accepted");
        }

        /// <summary>
        /// Reads one SOH-started frame to ETX and copies its payload to targetStream if the check
        /// byte matches. A repeated SOH starts the frame over, and errors other than a check byte
        /// mismatch are logged and rethrown.
        /// </summary>
        private async Task<bool> ReceiveFrameSoh(Stream targetStream, TimeSpan readTimeout, CancellationToken token)
        {
            BccCalculator bccCalc = new BccCalculator();
            var state = ReadState.Unknown;
            var data = new MemoryStream();

            try
            {
                var buffer = new byte[256];
                while (true)
                {
                    var count = await Read(buffer, 0, buffer.Length, readTimeout, token);
                    for (var bufferPos = 0; bufferPos < count; bufferPos++)
                    {
                        var b = buffer[bufferPos];
                        switch (state)
                        {
                            case ReadState.Unknown:
                                if (b == SOH)
                                {
                                    state = ReadState.SohReceived;
                                    bccCalc.Reset();
                                }
                                break;
                            case ReadState.SohReceived:
                                if (b == SOH)
                                {
                                    state = ReadState.SohReceived;
                                    bccCalc.Reset();
                                    data.SetLength(0);
                                }
                                else
                                {
                                    bccCalc.Add(b);
                                    if (b == ETX)
                                    {
                                        state = ReadState.EtxReceived;
                                    }
                                    else
                                    {
                                        data.WriteByte(b);
                                    }
                                }
                                break;

                            case ReadState.EtxReceived:
                                if (bccCalc.BCC == b)
                                {
                                    data.Position = 0;
                                    data.CopyTo(targetStream);
                                    return true;
                                }

                                logger?.Debug("BCC error");
                                return false;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Debug(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads one STX-started frame and reports how it ended. Ok means it was closed by ETX,
        /// BlockOk means it was closed by EOT, and Nak means a NAK came before any STX. A payload
        /// matching the request is skipped as an echo, and timeouts are rethrown to the caller.
        /// </summary>
        private async Task<ReceiveResult> ReceiveFrameStx(Stream targetStream, TimeSpan readTimeout, CancellationToken token)
        {
            var bccCalc = new BccCalculator();
            var state = ReadState.Unknown;
            var data = new MemoryStream();

            try
            {
                var buffer = new byte[256];
                while (true)
                {
                    var count = await Read(buffer, 0, buffer.Length, readTimeout, token);
                    for (var bufferPos = 0; bufferPos < count; bufferPos++)
                    {
                        var b = buffer[bufferPos];
                        switch (state)
                        {
                            case ReadState.Unknown:
                                if (b == STX)
                                {
                                    state = ReadState.StxReceived;
                                    bccCalc.Reset();
                                }

                                if (b == NAK)
                                {
                                    return ReceiveResult.Nak;
                                }
                                break;

                            // A second STX drops what was gathered so far and starts the check sum
                            // again.
                            case ReadState.StxReceived:
                                if (b == STX)
                                {
                                    bccCalc.Reset();
                                    data.SetLength(0);
                                }
                                else
                                {
                                    bccCalc.Add(b);
                                    if (b == ETX)
                                    {
                                        state = ReadState.EtxReceived;
                                    }
                                    else if (b == EOT)
                                    {
                                        state = ReadState.EotReceived;
                                    }
                                    else
                                    {
                                        data.WriteByte(b);
                                    }
                                }
                                break;

                            case ReadState.EtxReceived:
                            case ReadState.EotReceived:
                                if (IsEcho(data))
                                {
                                    logger?.Debug("Echo received: " + Encoding.ASCII.GetString(data.ToArray()));
                                    data.SetLength(0);
                                    state = ReadState.Unknown;
                                }
                                else
                                {
                                    if (bccCalc.BCC == b)
                                    {
                                        data.Position = 0;
                                        // The payload is appended to targetStream, and the block
                                        // reader relies on that to build one stream from many
                                        // blocks.
                                        data.WriteTo(targetStream);
                                        return state == ReadState.EtxReceived ? ReceiveResult.Ok : ReceiveResult.BlockOk;
                                    }

                                    logger?.Debug("BCC error");
                                    return ReceiveResult.BccError;
                                }
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                logger?.Debug(e.Message);
                throw;
            }
        }

        /// <summary>
        /// Sends the fixed five-byte break frame SOH "B0" ETX with a constant check byte instead of
        /// a computed one, and records it as the last send.
        /// </summary>
        private async Task SendModeCExit(CancellationToken token)
        {
            sendBuffer[0] = SOH;
            sendBuffer[1] = 66; //'B'
            sendBuffer[2] = 0x30; //'0'
            sendBuffer[3] = ETX;
            sendBuffer[4] = (byte)'q'; // BCC;
            sendLength = 5;

            await Write(sendBuffer, 0, sendLength, token);
            stream.Flush();
        }

        /// <summary>
        /// Does nothing unless a session is open. Otherwise it sends the break, then either waits
        /// for an ACK or reads away an echo of the break, and returns to the start rate.
        /// </summary>
        private async Task ExitModeC(CancellationToken token)
        {
            if (modeC)
            {
                await SendModeCExit(token);
                if (deviceSpecifica.AckForB0)
                {
                    await WaitForAck(deviceSpecifica.DefaultTimeout, token);
                }
                else
                {
                    // Without an ACK from the device, it pauses 100 ms and then reads up to five
                    // bytes, the break frame's length, into recvBuffer. A timeout on that read is
                    // ignored.
                    await Task.Delay(100, token);
                    try
                    {
                        await Read(recvBuffer, 0, this.sendLength, TimeSpan.FromMilliseconds(100), token);
                    }
                    catch (TimeoutException)
                    {
                        // not important
                    }
                }

                await SetBaudrate(deviceSpecifica.StartBaudrate, token);
                modeC = false;
            }
        }

        /// <summary>
        /// Reads at most count bytes under its own deadline linked with the caller's token. Expiry
        /// of that deadline becomes a TimeoutException naming the milliseconds, while the caller's
        /// own cancellation stays an OperationCanceledException.
        /// </summary>
        private async Task<int> Read(byte[] buffer, int offset, int count,
            TimeSpan timeout, CancellationToken token)
        {
            using var timeoutTokenSource = new CancellationTokenSource(timeout);
            using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutTokenSource.Token);

            try
            {
                var readCount = await stream.ReadAsync(buffer, offset, count, combinedTokenSource.Token);

                // Only the bytes actually read are masked, so "A" received as 0xC1 becomes 0x41.
                if (convertParity)
                {
                    for (var i = offset; i < (offset + readCount); i++)
                    {
                        buffer[i] = (byte)(buffer[i] & 0x7F);
                    }
                }
                return readCount;
            }
            catch (OperationCanceledException)
            {
                if (timeoutTokenSource.IsCancellationRequested)
                {
                    throw new TimeoutException(string.Format("Read timeout expired ({0})", timeout.TotalMilliseconds));
                }

                throw;
            }
        }

        /// <summary>
        /// Counts the set bits among the low seven and returns true when that count is odd. For 'A'
        /// (0x41) there are two, so it returns false.
        /// </summary>
        private static bool IsEvenParity(byte b)
        {
            var count = 0;
            for (var i = 0; i < 7; i++)
            {
                if ((b & 0x01) == 0x01)
                {
                    count++;
                }

                b = (byte)(b >> 1);
            }

            return (count % 2) != 0;
        }

        /// <summary>
        /// Writes under the device's default timeout, turning its expiry into TimeoutException. In
        /// 7-bit parity mode it sets bit 7 on a copy wherever the low seven bits hold an odd count
        /// of ones, so sendBuffer keeps the plain bytes for echo checks.
        /// </summary>
        private async Task Write(byte[] buffer, int offset, int count, CancellationToken token)
        {
            using var timeoutTokenSource = new CancellationTokenSource(deviceSpecifica.DefaultTimeout);
            using var combinedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutTokenSource.Token);

            try
            {
                if (convertParity)
                {
                    buffer = (byte[])buffer.Clone();
                    for (var i = offset; i < (offset + count); i++)
                    {
                        if (IsEvenParity(buffer[i]))
                        {
                            buffer[i] = (byte)(buffer[i] | 0x80);
                        }
                    }
                }

                await stream.WriteAsync(buffer, offset, count, combinedTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                if (timeoutTokenSource.IsCancellationRequested)
                {
                    throw new TimeoutException(string.Format("Write timeout expired ({0})", deviceSpecifica.DefaultTimeout.TotalMilliseconds));
                }

                throw;
            }
        }

        /// <summary>
        /// Sends plain ASCII text such as "/?123!\r\n" and flushes. Text longer than sendBuffer's
        /// 1024 bytes makes GetBytes throw an ArgumentException.
        /// </summary>
        private async Task Send(string cmd, CancellationToken token)
        {
            sendLength = Encoding.ASCII.GetBytes(cmd, 0, cmd.Length, sendBuffer, 0);
            await Write(sendBuffer, 0, sendLength, token);
            stream.Flush();
        }

        /// <summary>
        /// Waits 200 ms before the single NAK byte, and the stream is not flushed afterwards.
        /// </summary>
        private async Task SendNak(CancellationToken token)
        {
            sendBuffer[0] = NAK;
            sendLength = 1;

            await Task.Delay(200, token);
            await Write(sendBuffer, 0, sendLength, token);
        }

        /// <summary>
        /// Waits 200 ms before the single ACK byte that asks the meter for the next profile block.
        /// </summary>
        private async Task SendAck(CancellationToken token)
        {
            sendBuffer[0] = ACK;
            sendLength = 1;

            await Task.Delay(200, token);
            await Write(sendBuffer, 0, sendLength, token);
        }

        /// <summary>
        /// Builds SOH, command, STX, parameter, ETX and the check byte, so "R1" with "1.8.0()"
        /// becomes SOH "R1" STX "1.8.0()" ETX BCC.
        /// </summary>
        private async Task SendFrameRequest(string command, string parameter, CancellationToken token)
        {
            sendBuffer[0] = SOH;
            sendLength = 1;
            sendLength += Encoding.ASCII.GetBytes(command, 0, command.Length, sendBuffer, sendLength);
            sendBuffer[sendLength] = STX;
            sendLength++;
            sendLength += Encoding.ASCII.GetBytes(parameter, 0, parameter.Length, sendBuffer, sendLength);
            sendBuffer[sendLength] = ETX;
            sendLength++;
            // The check byte comes from BccCalculator.Calc working from position 1, past the SOH,
            // and it is placed right after ETX.
            sendBuffer[sendLength] = BccCalculator.Calc(sendBuffer, 1, sendLength);
            sendLength++;

            await Write(sendBuffer, 0, sendLength, token);
        }

        /// <summary>
        /// Sends a frame whose command text carries its own parts, with no STX added here, after a
        /// 100 ms pause.
        /// </summary>
        private async Task SendFrameRequest(string command, CancellationToken token)
        {
            sendBuffer[0] = SOH;
            sendLength = 1;
            sendLength += Encoding.ASCII.GetBytes(command, 0, command.Length, sendBuffer, sendLength);
            sendBuffer[sendLength] = ETX;
            sendLength++;
            sendBuffer[sendLength] = BccCalculator.Calc(sendBuffer, 1, sendLength);
            sendLength++;

            await Task.Delay(100, token);
            await Write(sendBuffer, 0, sendLength, token);
        }

        /// <summary>
        /// Changes the rate only when it differs from the current one. It waits 350 ms, keeps the
        /// stream's data bits and parity, and clears any input received at the old rate.
        /// </summary>
        private async Task SetBaudrate(int baudrate, CancellationToken token)
        {
            if (baudrate != currentBaudrate)
            {
                await Task.Delay(350, token);
                this.stream.SetParams(baudrate, stream.DataBits, stream.Parity);
                stream.DiscardInBuffer();
                currentBaudrate = baudrate;
            }
        }

        /// <summary>
        /// Scrambles a six-character password with an eight-hex-digit operand and returns twelve
        /// hex digits. Shorter inputs make Substring or the indexing throw, and a non-hex operand
        /// makes byte.Parse throw.
        /// </summary>
        public static string ReallinEncryptPassword(string password, string operand)
        {
            var operandbytes = new[]
                               {
                                   byte.Parse(operand.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                                   byte.Parse(operand.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                                   byte.Parse(operand.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                                   byte.Parse(operand.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)
                               };
            var values = new int[3];
            var divisors = new[] { 13, 7, 11 };

            // Each pair of password characters forms a 16-bit value, and "00" gives 0x3030. That
            // value is rotated left by the operand byte modulo 13, 7 or 11. With operand
            // "0F080C05", the first byte 15 gives 15 % 13 = 2 rotations, turning 0x3030 into
            // 0xC0C0.
            for (var i = 0; i < 3; i++)
            {
                var j = (password[i * 2] * 0x100) + password[i * 2 + 1];
                var divresult = operandbytes[i] / divisors[i];

                var max = operandbytes[i] - (divresult * divisors[i]);
                for (var k = 0; k < max; k++)
                {
                    // Bit 15 is carried round into bit 0. Bits that move above bit 15 are not
                    // tested again and are dropped by the masks below, so the effect is a 16-bit
                    // rotation.
                    if ((j & 0x8000) == 0x8000)
                    {
                        j <<= 1;
                        j++;
                    }
                    else
                    {
                        j <<= 1;
                    }
                }

                values[i] = j;
            }

            var result = new byte[6];
            for (var i = 0; i < 3; i++)
            {
                var value = values[i] & 0xFF00;
                result[i * 2] = (byte)(value >> 8);
                result[i * 2 + 1] = (byte)(values[i] & 0xFF);

                // Both bytes of each value are reduced by the fourth operand byte with byte
                // wrap-around. With the example above, 0xC0 - 5 gives 0xBB, so the first pair
                // becomes "BBBB".
                result[i * 2] = (byte)(result[i * 2] - operandbytes[3]);
                result[i * 2 + 1] = (byte)(result[i * 2 + 1] - operandbytes[3]);
            }

            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}", result[0], result[1], result[2], result[3], result[4], result[5]);
        }

        /// <summary>
        /// The position of a receive loop inside a frame: waiting for a start byte, inside the
        /// payload, or just past the ETX or EOT that comes before the check byte.
        /// </summary>
        private enum ReadState
        {
            Unknown,
            SohReceived,
            StxReceived,
            EtxReceived,
            EotReceived
        }

        /// <summary>
        /// How ReceiveFrameStx ended: a final frame, a block that more will follow, a check byte
        /// mismatch, or a NAK before any frame.
        /// </summary>
        private enum ReceiveResult
        {
            Ok,
            BlockOk,
            BccError,
            Nak
        }
    }
}
