/*
 * Holds the error text of a transmit acknowledgement and parses it into TxpkAckErrorType anew on
 * each read of ErrorStatus.
 */
using Newtonsoft.Json;

namespace LoRaLib.Udp
{
    [JsonObject(Title = "txpk_ack")]
    public class SemtechTxAckStatus
    {
        public string Error { get; set; }

        public TxpkAckErrorType ErrorStatus
        {
            get
            {
                return Error.ParseEnum<TxpkAckErrorType>();
            }
        }
    }
}
