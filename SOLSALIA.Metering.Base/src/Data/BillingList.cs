/*
 * Carries one device list read: ids, timestamp, raw bytes and decoded register values.
 */
using System;
using System.Collections.Generic;

namespace SOLSALIA.Metering.Base.Data
{
  public class BillingList
  {
    public BillingList()
    {
      // Values starts as an empty list rather than null.
      Values = new List<RegisterValue>();
    }

    public string DeviceId { get; set; }
    public string ListId { get; set; }
    public DateTime Timestamp { get; set; }
    public string RawDataIdent { get; set; }
    public byte[] RawData { get; set; }
    public List<RegisterValue> Values { get; set; }
  }
}
