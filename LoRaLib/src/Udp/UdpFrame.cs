/*
 * Wraps one datagram of a gateway UDP protocol: a version byte, a two-byte token high byte first,
 * a message id byte and then a body that depends on the id. Parsing reads fields lazily from the
 * stored buffer, and Payload, GatewayId, Json, RxJson and TxJson are rebuilt on every access.
 * Building goes through the static Create* factories, which write the same header through the
 * private Create and return a frame around the new bytes. Serialize returns that stored array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    public class UdpFrame
    {
        private readonly byte[] buffer;

        public UdpFrame(byte[] data)
        {
            // Arrays of 0 to 3 bytes are rejected. For a null array the lifted comparison is
            // false, so the error comes from the token read below instead.
            if (data?.Length < 4)
            {
                throw new ArgumentException(nameof(data));
            }

            // The caller's array is kept by reference, so later changes to it show through every
            // property and Serialize.
            this.buffer = data;
            // Bytes 1 and 2 form the token high byte first, e.g. 0x12, 0x34 gives 0x1234; Create
            // writes it in the same order.
            this.RandomToken = (ushort)((data[1] << 8) | data[2]);
            this.CreatedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// When was this package created
        /// </summary>
        public DateTime CreatedAt { get; private set; }
        public byte ProtocolVersion => this.buffer[0];

        public ushort RandomToken { get; set; }

        public MessageId MessageId => (MessageId)this.buffer[3];

        /// <summary>
        /// Everything after the 4-byte header, but only for the three ids that carry a body; null
        /// otherwise.
        /// </summary>
        public byte[] Payload => this.IsPayloadFrame ? buffer.Skip(4).Take(buffer.Length - 4).ToArray() : null;

        /// <summary>
        /// For these ids the 8 bytes after the header are the gateway id; a shorter body yields
        /// fewer bytes, since Take stops at the end.
        /// </summary>
        public byte[] GatewayId => this.IsGatewayIdFrame ? buffer.Skip(4).Take(8).ToArray() : null;

        public string Json
        {
            get
            {
                try
                {
                    switch (this.MessageId)
                    {
                        case MessageId.PushData:
                            // PushData and TxAck bodies start with the 8-byte gateway id, so the
                            // JSON text begins at payload offset 8, while a PullResp body is JSON
                            // from its first byte.
                            return Encoding.ASCII.GetString(this.Payload.Skip(8).ToArray());
                        case MessageId.PullResp:
                            return Encoding.ASCII.GetString(this.Payload);
                        case MessageId.TxAck:
                            return Encoding.ASCII.GetString(this.Payload.Skip(8).ToArray());
                        case MessageId.PushAck:
                        case MessageId.PullData:
                        case MessageId.PullAck:
                        default:
                            return null;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
               
            }
        }

        public bool IsPayloadFrame => this.MessageId == MessageId.PushData || this.MessageId == MessageId.PullResp || this.MessageId == MessageId.TxAck;

        public bool IsGatewayIdFrame => this.MessageId == MessageId.PushData || this.MessageId == MessageId.TxAck || this.MessageId == MessageId.PullData;

        public UdpRxJson RxJson
        {
            get
            {
                // A null Json and a failed deserialization both give null here, so a null result
                // does not tell which happened.
                if (this.Json == null)
                {
                    return null;
                }
                try
                {
                    // The target type matches the rxpk and stat body that PushData carries.
                    return JsonConvert.DeserializeObject<UdpRxJson>(this.Json);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
               
            }
        }

        public UdpTxJson TxJson
        {
            get
            {
                if (this.Json == null)
                {
                    return null;
                }
                try
                {
                    
                    return JsonConvert.DeserializeObject<UdpTxJson>(this.Json);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }

            }
        }

        public byte[] Serialize()
        {
            return this.buffer;
        }

        public static UdpFrame CreatePullData(byte[] gatewayId, byte protocolVersion)
        {
            // The gateway id must be exactly 8 bytes, and the token is always 0 for frames built
            // here.
            if (gatewayId == null || gatewayId.Length != 8)
            {
                throw new ArgumentException(nameof(gatewayId));
            }

            return Create(MessageId.PullData, protocolVersion, 0, gatewayId);
        }

        public static UdpFrame CreatePullAck(byte protocolVersion, ushort randomToken)
        {
            // Header only, echoing the caller's token, with nothing after byte 3.
            return Create(MessageId.PullAck, protocolVersion, randomToken);
        }

        public static UdpFrame CreatePullResp(SemtechTxpk semtechTxpk, byte protocolVersion, byte[] gatewayId)
        {
            var jsonString = JsonConvert.SerializeObject(new UdpTxJson(semtechTxpk));

            // Encoding.ASCII turns any non-ASCII character in the JSON into '?', and the frame is
            // built with token 0.
            var payload = Encoding.ASCII.GetBytes(jsonString);

            var frame = Create(MessageId.PullResp, protocolVersion, 0, payload);

            return frame;
        }

        public static UdpFrame CreatePushData(byte protocolVersion, ushort randomToken, byte[] gatewayId, SemtechRxpk semtechRxpk, Phy.PhyPayload phyPayload)
        {
            if (gatewayId == null || gatewayId.Length != 8)
            {
                throw new ArgumentException(nameof(gatewayId));
            }

            if (semtechRxpk == null)
            {
                throw new ArgumentNullException(nameof(semtechRxpk));
            }

            if (phyPayload == null)
            {
                throw new ArgumentNullException(nameof(phyPayload));
            }

            // The body is the gateway id followed by the rxpk JSON, the same split the Json getter
            // undoes at offset 8.
            var data = new List<byte>();

            data.AddRange(gatewayId);

            var jsonString = JsonConvert.SerializeObject(new UdpRxJson(semtechRxpk));

            data.AddRange(Encoding.ASCII.GetBytes(jsonString));

            var frame = Create(MessageId.PushData, protocolVersion, randomToken, data.ToArray());

            return frame;
        }

        public static UdpFrame CreatePushAck(byte protocolVersion, ushort randomToken)
        {
            // Header only, echoing the caller's token.
            return Create(MessageId.PushAck, protocolVersion, randomToken);
        }

        /// <summary>
        /// Writes the 4-byte header and then appends the body for ids that need one. Ids with no
        /// case, such as TxAck, throw ArgumentOutOfRangeException, so no TxAck frame can be built
        /// here.
        /// </summary>
        private static UdpFrame Create(MessageId mid, byte protocolVersion, ushort randomToken, byte[] udpPayload = null)
        {
            // The token is split high byte first, e.g. 0xABCD becomes 0xAB, 0xCD.
            var data = new List<byte>
            {
                protocolVersion,
                (byte) (randomToken >> 8),
                (byte) randomToken,
                (byte) mid
            };

            switch (mid)
            {
                case MessageId.PushData:
                    if (udpPayload == null) throw new ArgumentNullException(nameof(udpPayload));
                    data.AddRange(udpPayload);
                    break;
                case MessageId.PushAck:
                    // nothing to add
                    break;
                case MessageId.PullData:
                    if (udpPayload == null) throw new ArgumentNullException(nameof(udpPayload));
                    data.AddRange(udpPayload);
                    break;
                case MessageId.PullResp:
                    if (udpPayload == null) throw new ArgumentNullException(nameof(udpPayload));
                    data.AddRange(udpPayload);
                    break;
                case MessageId.PullAck:
                    //nothing to add
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mid), mid, null);
            }

            // Goes back through the constructor, so the token is read again from the bytes just
            // written and CreatedAt is set to the current UTC time.
            return new UdpFrame(data.ToArray());
        }
    }
}
