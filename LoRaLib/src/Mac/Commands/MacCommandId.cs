/*
 * Identifiers that MacCommand.Cid reads from and writes to byte 0 of the buffer.
 */
namespace LoRaLib.Mac.Commands
{
    public enum MacCommandId
    {
        LinkCheck = 0x02,
        LinkAdr = 0x03,
        DutyCycle = 0x04,
        RxParamSetup = 0x05,
        DevStatus = 0x06,
        NewChannel = 0x07,
        RxTimingSetup = 0x08
    }
}
