/*
 * JSON wrapper for an rxpk array and an optional stat object; the one-argument constructor wraps a
 * single received packet and leaves SemtechStat null.
 */
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    public class UdpRxJson
    {
        public UdpRxJson()
        {
        }

        public UdpRxJson(SemtechRxpk semtechRxpk)
        {
            this.SemtechRxpkList = new[] { semtechRxpk };
        }

        [JsonProperty(PropertyName = "rxpk")]
        public SemtechRxpk[] SemtechRxpkList { get; set; }

        [JsonProperty(PropertyName = "stat")]
        public SemtechStat SemtechStat { get; set; }
    }
}
