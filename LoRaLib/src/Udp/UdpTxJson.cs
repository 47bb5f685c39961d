/*
 * JSON wrapper holding one txpk object under the "txpk" key; CreatePullResp serializes it and
 * TxJson deserializes it.
 */
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    public class UdpTxJson
    {
        public UdpTxJson()
        {
        }

        public UdpTxJson(SemtechTxpk semtechTxpk)
        {
            this.SemtechTxpk = semtechTxpk;
        }

        [JsonProperty(PropertyName = "txpk")]
        public SemtechTxpk SemtechTxpk { get; set; }
    }
}
