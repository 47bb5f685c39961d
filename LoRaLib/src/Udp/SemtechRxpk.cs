/*
 * Maps one received-packet entry of the gateway JSON, property by property through JsonProperty
 * names, and adds three values of its own. Status, GatewayId and CreatedAt carry no JsonProperty
 * or JsonIgnore attribute, so Newtonsoft.Json serializes them under their C# names.
 */
using System;
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    [JsonObject(Title = "rxpk")]
    public class SemtechRxpk
    {
        [JsonProperty(PropertyName = "time")]
        public string Time { get; set; }

        /// <summary>
        /// An unsigned 32-bit counter value; UplinkPacket orders its frames by it to find the
        /// latest one.
        /// </summary>
        [JsonProperty(PropertyName = "tmst")]
        public uint Timestamp { get; set; }

        [JsonProperty(PropertyName = "freq")]
        public decimal Frequency { get; set; }

        [JsonProperty(PropertyName = "chan")]
        public uint Channel { get; set; }

        [JsonProperty(PropertyName = "rfch")]
        public uint RfChain { get; set; }

        [JsonProperty(PropertyName = "stat")]
        public sbyte CrcStatus { get; set; }

        [JsonProperty(PropertyName = "modu")]
        public string Modulation { get; set; }

        [JsonProperty(PropertyName = "datr")]
        public string LoRaDatarate { get; set; }

        [JsonProperty(PropertyName = "codr")]
        public string LoRaCodingRateId { get; set; }

        [JsonProperty(PropertyName = "rssi")]
        public int Rssi { get; set; }

        [JsonProperty(PropertyName = "lsnr")]
        public decimal Lsnr { get; set; }

        /// <summary>
        /// RF packet payload size in bytes
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public uint PayloadSize { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        public RxpkStatus Status { get; set; }

        public string GatewayId { get; set; }

        /// <summary>
        /// This is the time where this rx packet was received and parsed / build
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Decodes Data again on every access; a null Data throws ArgumentNullException and text
        /// that is not base64 throws FormatException.
        /// </summary>
        public byte[] DataBytes => Convert.FromBase64String(this.Data);
    }
}
