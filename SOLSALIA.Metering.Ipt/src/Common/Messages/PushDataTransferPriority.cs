/*
 * Byte priority levels for push data, from Low (0) up to Alarm (3).
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum PushDataTransferPriority : byte
    {
        Low = 0x00,
        Normal = 0x01,
        High = 0x02,
        Alarm = 0x03
    }

}
