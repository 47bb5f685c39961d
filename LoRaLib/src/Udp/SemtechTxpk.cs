/*
 * Maps the transmit-packet object sent to the gateway, one JsonProperty per wire field. CreatedAt
 * and Status are JsonIgnore'd local values. With default serializer settings every other property
 * is written, booleans and zeros included, so a false Immediate or zero Power still appears in the
 * JSON.
 */
using System;
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    [JsonObject(Title = "txpk")]
    public class SemtechTxpk
    {
        [JsonProperty(PropertyName = "imme")]
        public bool Immediate { get; set; }

        [JsonProperty(PropertyName = "tmst")]
        public uint Timestamp { get; set; }

        [JsonProperty(PropertyName = "freq")]
        public decimal Frequency { get; set; }

        [JsonProperty(PropertyName = "rfch")]
        public uint RfChain { get; set; }

        [JsonProperty(PropertyName = "powe")]
        public uint Power { get; set; }

        [JsonProperty(PropertyName = "modu")]
        public string Modulation { get; set; }

        [JsonProperty(PropertyName = "datr")]
        public string LoRaDatarate { get; set; }

        [JsonProperty(PropertyName = "codr")]
        public string LoRaCodingRateId { get; set; }

        [JsonProperty(PropertyName = "fdev")]
        public uint FskDeviation { get; set; }

        [JsonProperty(PropertyName = "ipol")]
        public bool LoRaModulationInversion { get; set; }

        [JsonProperty(PropertyName = "prea")]
        public uint PreambleSize { get; set; }

        /// <summary>
        /// RF packet payload size in bytes
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public uint PayloadSize { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        [JsonIgnore]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Holds a TxpkAckErrorType result locally, for example one parsed from a
        /// SemtechTxAckStatus, and never goes on the wire.
        /// </summary>
        [JsonIgnore]
        public TxpkAckErrorType Status { get; set; }

        /// <summary>
        /// If true, disables Phy crc
        /// </summary>
        [JsonProperty(PropertyName="ncrc")]
        public bool DisablePhyCrc { get; set; }
    }
}
