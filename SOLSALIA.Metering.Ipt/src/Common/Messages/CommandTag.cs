/*
 * Maps every IP-T command to its 16-bit code. Each response code is its request code with bit
 * 0x8000 cleared; for example, 0xC001 becomes 0x4001 and 0x9003 becomes 0x1003. The high nibble
 * groups the codes: 0xC covers login and push target registration, 0x9 covers connection and push
 * channel traffic, 0xA covers status queries, and 0xF covers device and live push commands.
 */
namespace SOLSALIA.Metering.Ipt.Common.Messages
{
    public enum CommandTag : ushort
    {
        //Login
        PublicLoginRequest = 0xC001,
        /// <summary>
        /// The pairing rule holds for every request in this enum, so a response code is its request
        /// code &amp; 0x7FFF.
        /// </summary>
        PublicLoginResponse = 0x4001,
        ScrambledLoginRequest = 0xC002,
        ScrambledLoginResponse = 0x4002,
        MultiPublicLoginRequest = 0xC009,
        MultiPublicLoginResponse = 0x4009,
        MultiScrambledLoginRequest = 0xC00A,
        MultiScrambledLoginResponse = 0x400A,
        LogoutRequest = 0xC004,
        LogoutResponse = 0x4004,
        MaintenanceRequest = 0xC003,
        MaintenanceResponse = 0x4003,

        //Connect
        ConnectionOpenRequest = 0x9003,
        ConnectionOpenResponse = 0x1003,
        ConnectionCloseRequest = 0x9004,
        ConnectionCloseResponse = 0x1004,
        DataTransferRequest = 0x9005,
        DataTransferResponse = 0x1005,

        ConnectedDeviceRequest = 0xF101,
        ConnectedDeviceResponse = 0x7101,

        LivePushRequest = 0xF201,
        LivePushResponse = 0x7201,

        //Status
        NetworkStatusRequest = 0xA004,
        NetworkStatusResponse = 0x2004,
        ProtocolVersionRequest = 0xA000,
        ProtocolVersionResponse = 0x2000,
        DeviceSoftwareRequest = 0xA001,
        DeviceSoftwareResponse = 0x2001,
        DeviceIdentifierRequest = 0xA003,
        DeviceIdentifierResponse = 0x2003,
        DeviceAuthenticationRequest = 0xA006,
        DeviceAuthenticationResponse = 0x2006,
        DeviceTimeRequest = 0xA007,
        DeviceTimeResponse = 0x2007,
        IPStatisticRequest = 0xA005,
        IPStatisticResponse = 0x2005,

        //Push
        PushChannelOpenRequest = 0x9000,
        /// <summary>
        /// The push channel commands share the 0x9 range with the connection commands and use the
        /// low codes 0x9000 to 0x9002.
        /// </summary>
        PushChannelOpenResponse = 0x1000,
        PushChannelCloseRequest = 0x9001,
        PushChannelCloseResponse = 0x1001,
        PushDataTransferRequest = 0x9002,
        PushDataTransferResponse = 0x1002,
        /// <summary>
        /// Push target registration lives in the 0xC range with login, while the name list query
        /// uses the 0xA status range.
        /// </summary>
        PushTargetDeregisterRequest = 0xC006,
        PushTargetDeregisterResponse = 0x4006,
        PushTargetRegisterRequest = 0xC005,
        PushTargetRegisterResponse = 0x4005,
        PushTargetNamelistRequest = 0xA008,
        PushTargetNamelistResponse = 0x2008,
        
        //wtg
        WtgRequest = 0xC008,
        WtgResponse = 0x4008,

        //Errors
        UnknownCommandResponse = 0x7FFF
    }
}
