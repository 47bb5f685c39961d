/*
 * Builds, serializes and parses LoRaWAN PHY payloads for data frames and join exchanges, and
 * unwraps gateway UDP frames. Data frames are laid out byte by byte with little-endian address and
 * counter fields. The FRMPayload is XOR-ed with an AES keystream, keyed by the network session key
 * on port 0 and by the application session key otherwise, and a four-byte AES-CMAC over the header
 * and ciphertext is appended. Join accepts use session keys derived from the application key, get
 * a MIC over their plain fields, and are then put through AES decryption block by block. Parsing
 * reverses this: fields are read in order, the payload is decrypted when a key is given, and the
 * MIC is recomputed and compared; every member is static and keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using LoRaLib.Mac;
using LoRaLib.Mac.Commands;
using LoRaLib.Phy;
using LoRaLib.Udp;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Serilog;

namespace LoRaLib
{
    /// <summary>
    /// Base class for dataframe serialization and deserliazation
    /// </summary>
    public class Packetizer
    {
        /// <summary>
        /// Create phy payload for a data frame.
        /// </summary>
        public static PhyPayload CreatePhyPayloadPacket(MessageType messageType, uint devAddr, byte[] payloadBytes, ushort txCnt, byte? port, bool ackBit = false, bool fpending = false, byte[] macCommands = null)
        {
            // Only the header and payload fields are filled in here; no encryption or MIC happens
            // until SerializePhyPayload, which reads FrmPayload, FPort and FOpts back from this
            // object.
            var res = new PhyPayload()
            {
                MessageType = messageType,
                MacPayload = new MacPayload()
                {
                    Fhdr = new FrameHeader()
                    {
                        DeviceAddress = devAddr,
                        FCtrlAck = ackBit,
                        FPending = fpending,
                        FCnt = txCnt,
                        FOpts = macCommands,
                        FOptsLen = (uint)(macCommands == null ? 0 : macCommands.Length)
                    },
                    FPort = port,
                    FrmPayload = payloadBytes
                },
                Mic = null
            };
            return res;
        }

        /// <summary>
        /// Create phy payload for response to a join request.
        /// </summary>
        public static PhyPayload CreatePhyPayloadPacket(MacJoinRequest request, byte[] appKey, byte[] appNonce, byte[] netId, uint newDeviceAddress, out byte[] nwkSkey, out byte[] appSkey)
        {
            // Both session keys come from the same application key, AppNonce, NetID and DevNonce
            // and differ only in the leading type byte: 1 gives the network session key and 2 the
            // application session key.
            nwkSkey = DecryptKeyDuringJoin(appKey, 1, appNonce, netId, request.DevNonce);
            appSkey = DecryptKeyDuringJoin(appKey, 2, appNonce, netId, request.DevNonce);

            // CfList is left unset, so SerializePhyPayload will produce a single 16-byte encrypted
            // block for this join accept; DlSettings is fixed at 0 and RxDelay at 1.
            var res = new PhyPayload()
            {
                MessageType = MessageType.JoinAccept,
                MacJoinResponse = new MacJoinResponse()
                {
                    AppNonce = appNonce,
                    NetId = netId,
                    DevAddr = newDeviceAddress.ConvertToBytes(4),
                    DlSettings = 0x00,
                    RxDelay = 0x01
                }
            };
            return res;

        }

        /// <summary>
        /// Serialize PhyPayload to byte[] ready to be base64 encoded and transmitted over UDP.
        /// </summary>
        public static byte[] SerializePhyPayload(PhyPayload phyPayload, byte[] nwkSkey, byte[] appSkey, byte[] appKey)
        {
            // pos is the write cursor into payload; each field advances it, and the MIC is written
            // last into the final four slots.
            int pos = 0;

            if (phyPayload.MessageType == MessageType.UnconfirmedDataUp || phyPayload.MessageType == MessageType.UnconfirmedDataDown ||
                phyPayload.MessageType == MessageType.ConfirmedDataUp || phyPayload.MessageType == MessageType.ConfirmedDataDown)
            {
                // FrmPayload must be non-null even without an FPort, because its length is always
                // read; for example, a 5-byte payload with FPort set and no FOpts gives 5 + 1 + 4
                // + 1 + 2 + 1 + 0 + 4 = 18 bytes.
                var payload = new byte[
                    phyPayload.MacPayload.FrmPayload.Length + // Frame Palyload length
                    1 + //phyPayload.Mhdr + 
                    4 + // phyPayload.MacPayload.Fhdr.DeviceAddress
                    1 + //phyPayload.MacPayload.Fhdr.FCtrl
                    2 + //phyPayload.MacPayload.Fhdr.FCnt
                    (phyPayload.MacPayload.FPort != null ? 1 : 0) + //phyPayload.MacPayload.FPort
                    phyPayload.MacPayload.Fhdr.FOptsLen + // Frame Options length
                    4 //MIC length
                ];
                // MHDR comes first, then DevAddr least significant byte first, so 0x26011BDA is
                // written as DA 1B 01 26.
                payload[pos++] = phyPayload.Mhdr;
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.DeviceAddress);
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.DeviceAddress >> 8);
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.DeviceAddress >> 16);
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.DeviceAddress >> 24);
                payload[pos++] = phyPayload.MacPayload.Fhdr.FCtrl;
                // Only the low 16 bits of FCnt go on the wire, least significant byte first; the
                // MIC below still receives the full counter value.
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.FCnt);
                payload[pos++] = (byte)(phyPayload.MacPayload.Fhdr.FCnt >> 8);

                // MAC commands
                if (phyPayload.MacPayload.Fhdr.FOpts != null)
                {
                    // MAC commands are copied unencrypted and sit between FCnt and FPort.
                    foreach (var @opt in phyPayload.MacPayload.Fhdr.FOpts)
                    {
                        payload[pos++] = @opt;
                    }
                }

                var messageType = phyPayload.MessageType;
                // The direction feeds both the payload keystream and the MIC, so the sender and
                // the parser must derive the same value from the message type.
                var direction = DetectDirection(messageType);
                // With no FPort, nothing is written between the FOpts and the MIC.
                if (phyPayload.MacPayload.FPort != null)
                {
                    payload[pos++] = phyPayload.MacPayload.FPort.Value;
                    // Port 0 selects the network session key; any other port selects the
                    // application session key.
                    byte[] calcKey = phyPayload.MacPayload.FPort == 0 ? nwkSkey : appSkey;

                    var mp = phyPayload.MacPayload;
                    // The payload object is changed in place: FrmPayloadPlain keeps the clear
                    // bytes and FrmPayload is replaced by ciphertext of the same length, which is
                    // what gets copied into the frame.
                    mp.FrmPayloadPlain = mp.FrmPayload;
                    mp.FrmPayload = Encrypt(mp.FrmPayload, calcKey, mp.Fhdr.DeviceAddress, direction, mp.Fhdr.FCnt);


                    foreach (var b in phyPayload.MacPayload.FrmPayload)
                    {
                        payload[pos++] = b;
                    }

                    // FrmPayloadString is an ASCII view of the clear payload, so any byte above
                    // 0x7F shows up as '?'.
                    mp.FrmPayloadString = System.Text.Encoding.ASCII.GetString(mp.FrmPayloadPlain);
                }

                // The MIC covers every byte except the last four, from MHDR through the encrypted
                // payload; the trailing four slots are still zero and are left out.
                var bytesToHash = payload.Take(payload.Length - 4).ToArray();
                // The MIC is computed after encryption, so it covers the ciphertext, and it always
                // uses the network session key, whatever the port.
                phyPayload.Mic = CalculatePayloadMic(bytesToHash, nwkSkey, direction, phyPayload.MacPayload.Fhdr.DeviceAddress,
                    phyPayload.MacPayload.Fhdr.FCnt);

                foreach (var b in phyPayload.Mic)
                {
                    payload[pos++] = b;
                }

                return payload;
            }
            else if (phyPayload.MessageType == MessageType.JoinAccept)
            {
                // For join accepts the MIC is computed first over the plain fields and is then
                // encrypted along with them.
                var mjr = phyPayload.MacJoinResponse;
                phyPayload.Mic = CalculateJoinResMic(appKey, phyPayload.Mhdr, mjr.AppNonce, mjr.NetId,
                    mjr.DevAddr, mjr.DlSettings, mjr.RxDelay, mjr.CfList);

                // The result is 16 bytes without a CfList, or 32 bytes with one.
                var encryptedBytes = EncryptJoinRes(appKey,
                    mjr.AppNonce, mjr.NetId, mjr.DevAddr,
                    mjr.DlSettings, mjr.RxDelay, mjr.CfList, phyPayload.Mic);

                List<byte> payload = new List<byte>();
                // MHDR stays unencrypted at the front; only the bytes after it are transformed.
                payload.Add(phyPayload.Mhdr);
                payload.AddRange(encryptedBytes);

                return payload.ToArray();
            }
            else
            {
                // Any other message type, a join request included, cannot be serialized here.
                throw new InvalidOperationException("Unknown message type");
            }
        }

        /// <summary>
        /// Reads only the header of a base64 frame, without keys or a MIC check: for a join request
        /// it returns null and fills joinRequest; otherwise it returns the frame header with
        /// DevAddr, FCtrl, FCnt and FOpts and sets joinRequest to null.
        /// </summary>
        public static FrameHeader DeserializeFrameHeader(string base64Data, out MacJoinRequest joinRequest)
        {
            var rawPacketBytes = System.Convert.FromBase64String(base64Data);
            // An empty frame is rejected before the MHDR byte is read.
            if (rawPacketBytes.Length < 1)
            {
                throw new ArgumentException("UdpFrame length invalid");
            }

            int pos = 0;
            var phyPayload = new PhyPayload()
            {
                Mhdr = rawPacketBytes[pos++],
            };

            if (phyPayload.MessageType == MessageType.JoinRequest)
            {
                phyPayload.MacJoinRequest = new MacJoinRequest();
                // 19 bytes are MHDR 1 + AppEUI 8 + DevEUI 8 + DevNonce 2; any bytes beyond those
                // are ignored here.
                if (rawPacketBytes.Length < 19)
                {
                    throw new ArgumentException(
                        $"UdpFrame length of: '{rawPacketBytes.Length}' invalid for a JoinRequest.");
                }

                // Skip/Take read at the fixed offsets 1 and 9 and do not move pos, so pos is
                // advanced by hand to land on the DevNonce at index 17.
                phyPayload.MacJoinRequest.AppEui = rawPacketBytes.Skip(1).Take(8).ToArray();
                pos += 8;
                phyPayload.MacJoinRequest.DevEui = rawPacketBytes.Skip(9).Take(8).ToArray();
                pos += 8;
                // DevNonce is assembled little-endian from bytes 17 and 18, so 0x34 then 0x12 give
                // 0x1234.
                phyPayload.MacJoinRequest.DevNonce |= rawPacketBytes[pos++];
                phyPayload.MacJoinRequest.DevNonce |= (ushort)(rawPacketBytes[pos++] << 8);
                joinRequest = phyPayload.MacJoinRequest;
                return null;
            }
            else 
            {

                // 8 bytes are MHDR + DevAddr 4 + FCtrl 1 + FCnt 2; FOpts are bounds-checked
                // separately byte by byte.
                if (rawPacketBytes.Length < 8)
                {
                    throw new ArgumentException(
                        $"UdpFrame length of {rawPacketBytes.Length} invalid for a payload frame.");
                }

                // DevAddr is assembled from four little-endian bytes by OR-ing each one into
                // place.
                phyPayload.MacPayload.Fhdr.DeviceAddress |= rawPacketBytes[pos++];
                phyPayload.MacPayload.Fhdr.DeviceAddress |= (uint) (rawPacketBytes[pos++] << 8);
                phyPayload.MacPayload.Fhdr.DeviceAddress |= (uint) (rawPacketBytes[pos++] << 16);
                phyPayload.MacPayload.Fhdr.DeviceAddress |= (uint) (rawPacketBytes[pos++] << 24);
                phyPayload.MacPayload.Fhdr.FCtrl = rawPacketBytes[pos++];
                // Only a 16-bit FCnt is present on the wire.
                phyPayload.MacPayload.Fhdr.FCnt = rawPacketBytes[pos++];
                phyPayload.MacPayload.Fhdr.FCnt |= (ushort) (rawPacketBytes[pos++] << 8);

                // When FOptsLen is 0, FOpts is left as it is; otherwise exactly that many bytes
                // are expected right after FCnt.
                if (phyPayload.MacPayload.Fhdr.FOptsLen != 0)
                {
                    phyPayload.MacPayload.Fhdr.FOpts = new byte[phyPayload.MacPayload.Fhdr.FOptsLen];

                    for (var i = 0; i < phyPayload.MacPayload.Fhdr.FOptsLen; i++)
                    {
                        // The check runs before each byte, so a truncated option field throws
                        // InvalidOperationException rather than an index error.
                        if (pos > (rawPacketBytes.Length - 1))
                        {
                            throw new InvalidOperationException("FOpts buffer length invalid");
                        }

                        phyPayload.MacPayload.Fhdr.FOpts[i] = rawPacketBytes[pos++];
                    }
                }

                joinRequest = null;
                return phyPayload.MacPayload.Fhdr;
            }
        }

        /// <summary>
        /// Fully parses a base64 frame: for data frames it decrypts FRMPayload when the matching
        /// session key is given and checks the MIC with nwkSkey; for join requests it checks the
        /// MIC with appKey. It throws on short buffers or a missing appKey, and returns (null,
        /// false) after logging when the MIC does not match.
        /// </summary>
        public static (PhyPayload phyPayload, bool hasValidMic) DeserializeBase64Payload(string base64Data, byte[] nwkSkey = null, byte[] appSKey = null, byte[] appKey = null)
        {
            var rawPacketBytes = System.Convert.FromBase64String(base64Data);
            // 12 bytes is the smallest data frame (MHDR 1 + DevAddr 4 + FCtrl 1 + FCnt 2 + MIC 4,
            // with no options, port or payload); a join request needs 23 bytes with its MIC and is
            // checked again below.
            if (rawPacketBytes.Length < 12)
            {
                throw new ArgumentException("Input buffer not long enough");
            }

            int pos = 0;
            var phyPayload = new PhyPayload()
            {
                Mhdr = rawPacketBytes[pos++],
            };

            if (phyPayload.MessageType == MessageType.JoinRequest)
            {
                // appKey is required before any parsing because the join request MIC can only be
                // checked with it.
                if (appKey == null)
                {
                    throw new ArgumentNullException(nameof(appKey));
                }

                if (rawPacketBytes.Length < 19)
                {
                    throw new ArgumentException("Input buffer not long enough");
                }

                phyPayload.MacJoinRequest = new MacJoinRequest();
                phyPayload.MacJoinRequest.AppEui = rawPacketBytes.Skip(1).Take(8).ToArray();
                pos += 8;
                phyPayload.MacJoinRequest.DevEui = rawPacketBytes.Skip(9).Take(8).ToArray();
                pos += 8;
                phyPayload.MacJoinRequest.DevNonce |= rawPacketBytes[pos++];
                phyPayload.MacJoinRequest.DevNonce |= (ushort)(rawPacketBytes[pos++] << 8);
            }
            else
            {
                // FrameHeader is a reference type, since null is returned for it above, so fhdr
                // and phyPayload.MacPayload.Fhdr are the same object and writes through either
                // name land in one header.
                var fhdr = phyPayload.MacPayload.Fhdr;
                fhdr.DeviceAddress |= rawPacketBytes[pos++];
                fhdr.DeviceAddress |= (uint)(rawPacketBytes[pos++] << 8);
                fhdr.DeviceAddress |= (uint)(rawPacketBytes[pos++] << 16);
                fhdr.DeviceAddress |= (uint)(rawPacketBytes[pos++] << 24);
                fhdr.FCtrl = rawPacketBytes[pos++];
                fhdr.FCnt = rawPacketBytes[pos++];
                fhdr.FCnt |= (ushort)(rawPacketBytes[pos++] << 8);

                if (phyPayload.MacPayload.Fhdr.FOptsLen != 0)
                {
                    // The whole option field is checked at once, and FOpts is allocated only after
                    // the check passes.
                    if (rawPacketBytes.Length < pos + fhdr.FOptsLen)
                    {
                        throw new InvalidOperationException("packet buffer is not long enough to read fopts");
                    }

                    phyPayload.MacPayload.Fhdr.FOpts = new byte[fhdr.FOptsLen];
                    for (var i = 0; i < fhdr.FOptsLen; i++)
                    {
                        fhdr.FOpts[i] = rawPacketBytes[pos++];
                    }
                }

                // An FPort is present only if more than four bytes remain after FOpts, because the
                // last four are always the MIC; a frame that is exactly header plus MIC leaves
                // FPort and FrmPayload unset.
                if (rawPacketBytes.Length > pos + 4)
                {
                    phyPayload.MacPayload.FPort = rawPacketBytes[pos++];

                    // The same rule applies again: payload bytes exist only if more than the four
                    // MIC bytes follow the port.
                    if (rawPacketBytes.Length > pos + 4)
                    {
                        // Everything between the port and the MIC is payload; a 20-byte frame
                        // without FOpts has pos 9 after the port, so payloadLen = 20 - 9 - 4 = 7.
                        var payloadLen = rawPacketBytes.Length - pos - 4;
                        phyPayload.MacPayload.FrmPayload = new byte[payloadLen];
                        for (var i = 0; i < payloadLen; i++)
                        {
                            phyPayload.MacPayload.FrmPayload[i] = rawPacketBytes[pos++];
                        }

                        // If the selected key is null, FrmPayload keeps the ciphertext and
                        // FrmPayloadPlain and FrmPayloadString stay unset, but the MIC is still
                        // checked below.
                        var decryptKey = phyPayload.MacPayload.FPort == 0 ? nwkSkey : appSKey;
                        if (decryptKey != null)
                        {
                            var mp = phyPayload.MacPayload;
                            // Decryption uses the same direction, DevAddr and 16-bit FCnt that the
                            // sender used for encryption.
                            mp.FrmPayloadPlain = Decrypt(mp.FrmPayload, decryptKey, mp.Fhdr.DeviceAddress,
                                DetectDirection(phyPayload.MessageType),
                                mp.Fhdr.FCnt);
                            mp.FrmPayloadString = System.Text.Encoding.ASCII.GetString(mp.FrmPayloadPlain);
                        }
                    }
                }
            }

            // This catches join requests shorter than 23 bytes and data frames whose FOpts run
            // into the last four bytes; for example, 12 bytes with FOptsLen 2 leave pos at 10, and
            // 12 < 14 throws.
            if (rawPacketBytes.Length < pos + 4)
            {
                throw new InvalidOperationException("packet buffer is not long enough to read MIC");
            }

            for (int i = 0; i < 4; i++)
            {
                phyPayload.Mic[i] = rawPacketBytes[pos++];
            }

            // The hash input is taken from the raw buffer, so it includes the ciphertext exactly
            // as received, minus the final four MIC bytes.
            byte[] bytesToHash = rawPacketBytes.Take(rawPacketBytes.Length - 4).ToArray();

            byte[] mic;
            // The join request MIC is rebuilt from the parsed fields with appKey, not from
            // bytesToHash.
            if (phyPayload.MessageType == MessageType.JoinRequest)
            {
                mic = CalculateJoinReqMic(appKey, phyPayload.Mhdr, phyPayload.MacJoinRequest.AppEui,
                    phyPayload.MacJoinRequest.DevEui, phyPayload.MacJoinRequest.DevNonce);
            }
            else
            {
                // A data MIC needs nwkSkey; the direction, DevAddr and FCnt come from the header
                // parsed above.
                mic = CalculatePayloadMic(bytesToHash, nwkSkey, DetectDirection(phyPayload.MessageType),
                    phyPayload.MacPayload.Fhdr.DeviceAddress, phyPayload.MacPayload.Fhdr.FCnt);
            }

            // On a mismatch the parsed frame is discarded and the caller only learns that the MIC
            // failed.
            if (!mic.SequenceEqual(phyPayload.Mic))
            {
                Log.Error("Invalid MIC but (suppressed)...");
                return (null, false);
            }

            return (phyPayload, true);
        }

        /// <summary>
        /// Parse MAC commands from a byte[]
        /// </summary>
        /// <param name="mt"></param>
        /// <param name="micCmdBuffer"></param>
        /// <returns></returns>
        public static List<MacCommand> ParseMacCommands(MessageType mt, byte[] micCmdBuffer)
        {
            // Commands are parsed front to back, and each one found is appended in wire order; an
            // empty buffer returns an empty list.
            List<MacCommand> ret = new List<MacCommand>();
            // The direction decides whether each id is read as a request or an answer, which
            // changes its byte count.
            var dir = DetectDirection(mt);

            // This is a working copy; each pass consumes one command from its front, and the loop
            // ends when every byte has been used.
            var mcl = new List<byte>(micCmdBuffer);
            while (mcl.Count > 0)
            {
                // The first byte selects the command; for example, LinkAdr takes 5 bytes downlink
                // and 2 bytes uplink, each count including the id byte.
                switch ((MacCommandId) mcl[0])
                {
                    case MacCommandId.LinkCheck:
                        // LinkCheck is the one command here whose request travels uplink, taking 1
                        // byte, while its 3-byte answer travels downlink.
                        if (dir == PacketDirection.Uplink)
                        {
                            // req - uplink
                            ret.Add(new LinkCheckReq(TakeCommand(mcl, 1)));
                        }
                        else
                        {
                            // ans - downlink
                            ret.Add(new LinkCheckRes(TakeCommand(mcl, 3)));
                        }

                        break;
                    case MacCommandId.LinkAdr:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new LinkAdrReq(TakeCommand(mcl, 5)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new LinkAdrRes(TakeCommand(mcl, 2)));
                        }

                        break;
                    case MacCommandId.DutyCycle:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new DutyCycleReq(TakeCommand(mcl, 2)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new DutyCycleRes(TakeCommand(mcl, 1)));
                        }

                        break;
                    case MacCommandId.RxParamSetup:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new RxParamSetupReq(TakeCommand(mcl, 5)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new RxParamSetupRes(TakeCommand(mcl, 2)));
                        }

                        break;
                    case MacCommandId.DevStatus:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new DevStatusReq(TakeCommand(mcl, 1)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new DevStatusRes(TakeCommand(mcl, 3)));
                        }

                        break;
                    case MacCommandId.NewChannel:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new NewChannelReq(TakeCommand(mcl, 6)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new NewChannelRes(TakeCommand(mcl, 2)));
                        }

                        break;
                    case MacCommandId.RxTimingSetup:
                        if (dir == PacketDirection.Downlink)
                        {
                            // req - downlink
                            ret.Add(new RxTimingSetupReq(TakeCommand(mcl, 2)));
                        }
                        else
                        {
                            // ans - uplink
                            ret.Add(new RxTimingSetupRes(TakeCommand(mcl, 1)));
                        }

                        break;
                    // An unknown command id throws ArgumentOutOfRangeException, so commands parsed
                    // before it are not returned.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The cursor advances by the length the constructed command reports, not by the
                // count given to TakeCommand; a zero length would loop forever and an oversized
                // one would overrun, so both throw.
                var length = ret.Last().Buffer.Length;
                if (length < 1 || length > mcl.Count)
                {
                    throw new InvalidOperationException("MAC command buffer length invalid");
                }

                // For a downlink buffer of a 5-byte LinkAdr followed by a 2-byte DutyCycle, the
                // first pass removes 5 bytes and the second removes 2, giving LinkAdrReq and then
                // DutyCycleReq.
                mcl.RemoveRange(0, length);
            }

            return ret;
        }

        /// <summary>
        /// Copies the first length bytes without removing them; ParseMacCommands removes them
        /// afterwards.
        /// </summary>
        private static IEnumerable<byte> TakeCommand(List<byte> buffer, int length)
        {
            // A command whose fixed size exceeds the bytes left throws instead of building a short
            // command.
            if (buffer.Count < length)
            {
                throw new InvalidOperationException("MAC command buffer length invalid");
            }

            return buffer.Take(length).ToArray();
        }

        /// <summary>
        /// Checks a raw data frame's MIC using the DevAddr and FCnt from an already parsed header,
        /// treating the last four bytes of rawPacketBytes as the received MIC.
        /// </summary>
        public static bool CheckMic(byte[] rawPacketBytes, PacketDirection direction, FrameHeader fhdr, byte[] nwkSkey)
        {
            // The hash input is every byte before the MIC, exactly as in SerializePhyPayload.
            var bytesToHash = rawPacketBytes.Take(rawPacketBytes.Length - 4).ToArray();
            var mic = CalculatePayloadMic(bytesToHash, nwkSkey, direction, fhdr.DeviceAddress, fhdr.FCnt);
            var toCheckMic = rawPacketBytes.Skip(rawPacketBytes.Length - 4).Take(4).ToArray();

            return mic.SequenceEqual(toCheckMic);
        }

        /// <summary>
        /// Parsing of the datagram happens entirely in the UdpFrame constructor.
        /// </summary>
        public static  UdpFrame DeserializeUdpFrame(byte[] buffer)
        {
            return new UdpFrame(buffer);
        }

        /// <summary>
        /// Returns the SemtechStat from a PushData UdpFrame
        /// </summary>
        /// <param name="udpFrame"></param>
        /// <returns></returns>
        public static SemtechStat DeserializeStatFromUdpFrame(UdpFrame udpFrame)
        {
            // Returns null if the frame, its RxJson or the stat is missing, rather than throwing.
            return udpFrame?.RxJson?.SemtechStat;
        }

        public static SemtechRxpk[] DeserializeRxpkFromUdpFrame(UdpFrame udpFrame)
        {
            // Only PushData frames carry received packets; other types log a warning and return
            // null.
            if (udpFrame.MessageId != MessageId.PushData)
            {
                Log.Warning("Udp frame is not of type PushData");
                return null;
            }

            // A missing or empty packet list also returns null, so callers get either null or a
            // non-empty array.
            if (udpFrame.RxJson.SemtechRxpkList == null || udpFrame.RxJson.SemtechRxpkList.Length == 0)
            {
                Log.Warning("No SemtechRxpkList found");
                return null;
            }

            // ToArray returns a separate array, so changes to it do not alter the frame's list.
            return udpFrame.RxJson.SemtechRxpkList.ToArray();
        }

        /// <summary>
        /// Converts the boolean to a byte: UnconfirmedDataDown, ConfirmedDataDown and JoinAccept
        /// map to PacketDirection value 1, and every other type maps to 0.
        /// </summary>
        private static PacketDirection DetectDirection(MessageType mt) => (PacketDirection)Convert.ToByte(mt == MessageType.UnconfirmedDataDown || mt == MessageType.ConfirmedDataDown || mt == MessageType.JoinAccept);

        /// <summary>
        /// Because the payload is XOR-ed with a keystream that depends only on key, address,
        /// direction and counter, running the encryption again on ciphertext restores the clear
        /// bytes.
        /// </summary>
        private static byte[] Decrypt(byte[] encryptedBytes, byte[] key, uint address, PacketDirection dir, uint sequenceCounter)
        {
            return Encrypt(encryptedBytes, key, address, dir, sequenceCounter);
        }

        /// <summary>
        /// LoRaWAN - Encrypt / decrypt payload
        /// </summary>
        /// <remarks>
        /// key: appskey or nwkskey
        /// </remarks>
        private static byte[] Encrypt(byte[] clearBytes, byte[] key, uint address, PacketDirection dir,
            uint sequenceCounter)
        {
            // Builds a 16-byte block a for each 16 bytes of payload, encrypts it with AES, and
            // XORs the result into the payload; the output has the same length as the input.
            List<byte> encBytes = new List<byte>();
            var a = new byte[16];
            // Block counters start at 1, so the first 16 payload bytes use block 1.
            byte blockNumber = 0x01;
            int payloadLength = clearBytes.Length;

            // Bytes 1 to 4 and byte 14 of the block stay zero; byte 15 holds the block counter.
            a[0] = 0x01; // Default

            // Bytes 5 to 13 hold the direction, then DevAddr and the counter, each least
            // significant byte first.
            a[5] = (byte) dir;
            a[6] = (byte) (address & 0xFF);
            a[7] = (byte) ((address >> 8) & 0xFF);
            a[8] = (byte) ((address >> 16) & 0xFF);
            a[9] = (byte) ((address >> 24) & 0xFF);

            a[10] = (byte) (sequenceCounter & 0xFF);
            a[11] = (byte) ((sequenceCounter >> 8) & 0xFF);
            a[12] = (byte) ((sequenceCounter >> 16) & 0xFF);
            a[13] = (byte) ((sequenceCounter >> 24) & 0xFF);

            // With a zero IV, encrypting a single 16-byte block this way gives the plain AES
            // encryption of a.
            using (var tdes = System.Security.Cryptography.Aes.Create())
            {
                tdes.Key = key;
                tdes.IV = new byte[16];

                // Full blocks come first; a 20-byte payload runs this loop once for bytes 0 to 15
                // and leaves payloadLength at 4.
                while (payloadLength >= 16)
                {
                    a[15] = blockNumber;
                    using (var encryptor =
                        tdes.CreateEncryptor()) // Key for 2ndpl_fcnt2 is the nwk session key, else app skey
                    {
                        using (var msEncrypt2 = new MemoryStream())
                        {
                            using (var csEncrypt2 = new CryptoStream(msEncrypt2, encryptor, CryptoStreamMode.Write))
                            {
                                csEncrypt2.Write(a, 0, a.Length);
                                var encryptedBytes = msEncrypt2.ToArray();

                                for (int i = 0; i < 16; i++)
                                {
                                    // (blockNumber - 1) * 16 + i indexes into the clear bytes, so
                                    // block 2 covers bytes 16 to 31.
                                    var curByte = (byte) (clearBytes[(blockNumber - 1) * 16 + i] ^ encryptedBytes[i]);
                                    encBytes.Add(curByte);
                                }
                            }
                        }
                    }

                    payloadLength -= 16;
                    blockNumber++;
                }

                // Any remainder uses the next counter value and only the first payloadLength
                // keystream bytes; in the 20-byte case, block 2 handles bytes 16 to 19.
                if (payloadLength > 0)
                {
                    a[15] = blockNumber;
                    using (var encryptor =
                        tdes.CreateEncryptor()) // Key for 2ndpl_fcnt2 is the nwk session key, else app skey
                    {
                        using (var msEncrypt2 = new MemoryStream())
                        {
                            using (var csEncrypt2 = new CryptoStream(msEncrypt2, encryptor, CryptoStreamMode.Write))
                            {
                                csEncrypt2.Write(a, 0, a.Length);
                                var encryptedBytes = msEncrypt2.ToArray();

                                for (int i = 0; i < payloadLength; i++)
                                {
                                    var curByte = (byte) (clearBytes[(blockNumber - 1) * 16 + i] ^ encryptedBytes[i]);
                                    encBytes.Add(curByte);
                                }
                            }
                        }
                    }
                }
            }

            // An empty input skips both stages and yields an empty array.
            return encBytes.ToArray();
        }

        /// <summary>
        /// LoRaWAN - Calculate message integrity code
        /// </summary>
        /// <remarks>
        /// key: appskey or nwkskey
        /// </remarks>
        private static byte[] CalculatePayloadMic(byte[] msg, byte[] key, PacketDirection dir, uint address, uint sequenceCounter)
        {
            // b0 is the block prepended to the message for the CMAC; bytes 1 to 4 and byte 14 stay
            // zero.
            byte[] b0 = new byte[16];
            byte[] mic = new byte[16];

            b0[0] = 0x49; // Default

            // Direction, DevAddr and counter use the same positions and byte order as the
            // encryption block, so both sides must agree on all three.
            b0[5] = (byte)dir;
            b0[6] = (byte)((address) & 0xFF);
            b0[7] = (byte)((address >> 8) & 0xFF);
            b0[8] = (byte)((address >> 16) & 0xFF);
            b0[9] = (byte)((address >> 24) & 0xFF);

            b0[10] = (byte)((sequenceCounter) & 0xFF);
            b0[11] = (byte)((sequenceCounter >> 8) & 0xFF);
            b0[12] = (byte)((sequenceCounter >> 16) & 0xFF);
            b0[13] = (byte)((sequenceCounter >> 24) & 0xFF);

            // Only the low 8 bits of the message length are stored, so a 300-byte message records
            // 44.
            b0[15] = (byte)(msg.Length & 0xFF);

            var engine = new AesEngine();
            var cmac = new CMac(engine);
            // AES-CMAC is keyed with the supplied key and run over b0 followed by the message.
            cmac.Init(new KeyParameter(key));
            cmac.BlockUpdate(b0, 0, b0.Length);
            cmac.BlockUpdate(msg, 0, msg.Length);
            cmac.DoFinal(mic, 0);

            // Only the first four bytes of the 16-byte CMAC are kept as the MIC.
            Array.Resize(ref mic, 4);

            return mic;
        }

        /// <summary>
        /// LoRaWAN - Calculate message integrity code
        /// </summary>
        /// <remarks>
        /// key: appskey or nwkskey
        /// </remarks>
        private static byte[] CalculateJoinReqMic(byte[] appKey, byte mhdr, byte[] appEUI, byte[] devEUI, ushort devNonce)
        {
            // The input is 19 bytes: MHDR, AppEUI and DevEUI as they appear on the wire, then
            // DevNonce least significant byte first, which matches how the parser assembled it.
            List<byte> msg = new List<byte>();
            byte[] mic = new byte[16];

            msg.Add(mhdr);
            msg.AddRange(appEUI);
            msg.AddRange(devEUI);
            msg.Add((byte) (devNonce & 0xFF));
            msg.Add((byte) ((devNonce >> 8) & 0xFF));

            var engine = new AesEngine();
            var cmac = new CMac(engine);
            cmac.Init(new KeyParameter(appKey));
            cmac.BlockUpdate(msg.ToArray(), 0, msg.Count);
            cmac.DoFinal(mic, 0);

            Array.Resize(ref mic, 4);

            return mic;
        }


        /// <summary>
        /// LoRaWAN - Calculate message integrity code
        /// </summary>
        /// <remarks>
        /// key: appskey or nwkskey
        /// </remarks>
        private static byte[] CalculateJoinResMic(byte[] appKey, byte mhdr, byte[] appNonce, byte[] netId,
            byte[] devAddr, byte dlsettings, byte rxdelay, byte[] cflist = null)
        {
            // The input is MHDR, AppNonce, NetID, DevAddr, DlSettings and RxDelay, in that order,
            // before any CFList.
            List<byte> msg = new List<byte>();
            byte[] mic = new byte[16];

            msg.Add(mhdr);
            msg.AddRange(appNonce);
            msg.AddRange(netId);
            msg.AddRange(devAddr);
            msg.Add(dlsettings);
            msg.Add(rxdelay);

            var engine = new AesEngine();
            var cmac = new CMac(engine);
            cmac.Init(new KeyParameter(appKey));
            cmac.BlockUpdate(msg.ToArray(), 0, msg.Count);

            // Feeding the CFList as a second update gives the same CMAC as if it had been appended
            // to msg.
            if (cflist != null)
            {
                cmac.BlockUpdate(cflist, 0, cflist.Length);
            }

            cmac.DoFinal(mic, 0);

            Array.Resize(ref mic, 4);

            return mic;
        }


        /// <summary>
        /// Lays out AppNonce, NetID, DevAddr, DlSettings, RxDelay, the optional CFList and the MIC,
        /// then transforms each 16-byte block separately with the application key.
        /// </summary>
        private static byte[] EncryptJoinRes(byte[] appkey,
            byte[] appnonce, byte[] netid, byte[] devaddr, byte dlsettings, byte rxdelay, byte[] cflist, byte[] mic)
        {
            // Without a CFList the fields total 3 + 3 + 4 + 1 + 1 + 4 = 16 bytes; with one, the
            // 32-byte buffer leaves exactly 16 bytes for it.
            byte[] encMsg = new byte[cflist == null ? 16 : 32];
            byte[] clearMessage = new byte[cflist == null ? 16 : 32];

            var count = 0;

            // Only the first three bytes of AppNonce and NetID and the first four of DevAddr are
            // used, so longer arrays are truncated.
            encMsg[count++] = appnonce[0];
            encMsg[count++] = appnonce[1];
            encMsg[count++] = appnonce[2];

            encMsg[count++] = netid[0];
            encMsg[count++] = netid[1];
            encMsg[count++] = netid[2];

            encMsg[count++] = devaddr[0];
            encMsg[count++] = devaddr[1];
            encMsg[count++] = devaddr[2];
            encMsg[count++] = devaddr[3];

            encMsg[count++] = dlsettings;
            encMsg[count++] = rxdelay;

            foreach (var b in cflist ?? new byte[0])
            {
                encMsg[count++] = b;
            }

            // The MIC goes after the CFList, so it takes the last four bytes of whichever buffer
            // size is in use.
            encMsg[count++] = mic[0];
            encMsg[count++] = mic[1];
            encMsg[count++] = mic[2];
            encMsg[count++] = mic[3];

            using (var tdes = System.Security.Cryptography.Aes.Create())
            {
                tdes.Key = appkey;
                tdes.IV = new byte[16];
                // With no padding each Read consumes exactly one 16-byte block, and with a zero IV
                // this works block by block like a plain AES transform.
                tdes.Padding = PaddingMode.None;

                // The AES decryption direction is used, so a receiver recovers the fields by
                // running AES encryption on each block.
                using (var decryptor = tdes.CreateDecryptor(tdes.Key, tdes.IV))
                {
                    using (var ms = new MemoryStream(encMsg))
                    {
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        {
                            cs.Read(clearMessage, 0, 16);
                        }
                    }
                }
            }

            // The second block is transformed on its own with a fresh zero IV, not chained to the
            // first.
            if (cflist != null)
            {
                // These are bytes 16 to 31 of encMsg.
                var firstBlock = encMsg.Skip(16).ToArray();
                using (var tdes = System.Security.Cryptography.Aes.Create())
                {
                    tdes.Key = appkey;
                    tdes.IV = new byte[16];
                    tdes.Padding = PaddingMode.None;

                    using (var decryptor = tdes.CreateDecryptor(tdes.Key, tdes.IV))
                    {
                        using (var ms = new MemoryStream(firstBlock))
                        {
                            using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                            {
                                // The output lands in the second half of clearMessage.
                                cs.Read(clearMessage, 16, 16);
                            }
                        }
                    }
                }
            }

            // MHDR is not included; the caller prepends it.
            return clearMessage;
        }

        /// <summary>
        /// Derives a 16-byte session key by AES-encrypting one block made of the key type,
        /// AppNonce, NetID and DevNonce under the application key.
        /// </summary>
        public static byte[] DecryptKeyDuringJoin(byte[] appkey, byte keyType, byte[] appnonce, byte[] netid,
            ushort devNonce)
        {
            // 9 bytes: type 1 + AppNonce 3 + NetID 3 + DevNonce 2; only the first three bytes of
            // AppNonce and NetID are read.
            byte[] encMsg = new byte[9];
            byte[] clearMessage = new byte[16];

            var buffIdx = 0;
            encMsg[buffIdx++] = keyType;

            for (int i = 0; i < 3; i++)
                encMsg[buffIdx++] = appnonce[i];
            for (int i = 0; i < 3; i++)
                encMsg[buffIdx++] = netid[i];

            // DevNonce goes in least significant byte first, matching the join request parsing.
            encMsg[buffIdx++] = (byte) (devNonce & 0xFF);
            encMsg[buffIdx++] = (byte) ((devNonce >> 8) & 0xFF);

            using (var tdes = System.Security.Cryptography.Aes.Create())
            {
                tdes.Key = appkey;
                tdes.IV = new byte[16];
                // Zero padding extends the 9 bytes to one 16-byte block, and with a zero IV the
                // result is a single AES block encryption.
                tdes.Padding = PaddingMode.Zeros;

                using (var encryptor = tdes.CreateEncryptor())
                {
                    using (var ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(encMsg, 0, encMsg.Length);
                            cs.FlushFinalBlock();
                            // FlushFinalBlock has written the padded block, so the returned array
                            // is the 16-byte key.
                            return ms.ToArray();
                        }
                    }
                }
            }
        }
    }
}
