/*
 * Names the eight values, 0 to 7, held in bits 4 to 6 of LinkAdrReq's redundancy byte.
 */
namespace LoRaLib.Mac
{
    public enum ChMaskCntl
    {
        ChannelsBlock1 = 0,
        ChannelsBlock2 = 1,
        ChannelsBlock3 = 2,
        ChannelsBlock4 = 3,
        ChannelsBlock5 = 4,
        ChannelsBlock6 = 5,
        ChannelsAllOn = 6,
        ChannelsAllOff = 7
    }
}
