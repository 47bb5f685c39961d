/*
 * Property bag that groups a meter's device class, server ID, manufacturer, serial number and
 * hardware and firmware versions, with no logic or validation.
 */
using SOLSALIA.Metering.LMN.BaseMeter.Utils;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
    public class MeterIdentification
    {
        public DeviceClass DeviceClass { get; set; }

        public ServerId ServerId { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerSerialNumber { get; set; }

        public string HardwareVersion { get; set; }

        public string FirmwareVersion { get; set; }
    }
}
