/*
 * Maps the gateway status object of the JSON, holding position and packet counters, under its
 * short property names. CreatedAt is marked JsonIgnore, so it is never read from or written to the
 * JSON and must be set in code.
 */
using System;
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    [JsonObject(Title = "stat")]
    public class SemtechStat
    {
        /// <summary>
        /// Kept as the raw string; no date parsing happens here.
        /// </summary>
        [JsonProperty(PropertyName = "time")]
        public string Time { get; set; }

        [JsonProperty(PropertyName = "lati")]
        public decimal Latitude { get; set; }

        [JsonProperty(PropertyName = "long")]
        public decimal Longitude { get; set; }

        [JsonProperty(PropertyName = "alti")]
        public decimal Altitude { get; set; }

        [JsonProperty(PropertyName = "rxnb")]
        public uint Rxnb { get; set; }

        [JsonProperty(PropertyName = "rxok")]
        public uint Rxok { get; set; }

        [JsonProperty(PropertyName = "rxfw")]
        public uint Rxfw { get; set; }

        [JsonProperty(PropertyName = "ackr")]
        public uint Ackr { get; set; }

        [JsonProperty(PropertyName = "dwnb")]
        public uint Dwnb { get; set; }

        [JsonProperty(PropertyName = "txnb")]
        public uint Txnb { get; set; }

        [JsonIgnore]
        public DateTime CreatedAt { get; set; }
    }
}
