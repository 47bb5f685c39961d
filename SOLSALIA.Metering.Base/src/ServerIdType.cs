/*
 * Byte codes for server ID kinds, with 0 unknown and 0xFF invalid.
 */
namespace SOLSALIA.Metering.Base
{
  public enum ServerIdType : byte
  {
    Unknown = 0,
    WirelessMBus = 0x01,
    WiredMBus = 0x02,
    EthernetMac = 0x05,
    Dke201002 = 0x06,
    Dke201007 = 0x09,
    Din438635 = 0x0A,
    Invalid = 0xFF,
  }
}
