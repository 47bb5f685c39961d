using System;

namespace SOLSALIA.Metering.Base.Data
{
  /// <summary>
  /// Describes one device as read by a driver. Nothing is initialized here, so SensorList stays
  /// null unless a driver fills it; each sensor reuses this type and can nest further sensors.
  /// </summary>
  public class DeviceInfo
  {
    // (Internal) Server ID of the device
    public string DeviceIdServerId { get; set; }

    // Serial Number based on Manufacturer ID and Serial number (e.g. AAA12345678)
    public string DeviceIdSerialNo { get; set; }

    // Device Type 
    public string DeviceType { get; set; }

    // Device Subtype (e.g. WSump, WSColdWater, ElectricityMeter...)
    public string DeviceSubType { get; set; }

    // HW Version
    public string HardwareVersion { get; set; }

    // FW Version
    public string FirmwareVersion { get; set; }

    // ECC Public Key (DER encoded Certificate/PublicKey)
    public string PublicKey { get; set; }

    // Device Status (lifecycle)
    public string Status { get; set; }

    // Provisioning: the hash of all config parameters combined
    public string ConfigHash { get; set; }

    // Wall time when the device was created/configured
    public Driver.DeviceTime CreatedAt { get; set; }

    // Sensor List when sensor value is true in device parameters
    public DeviceInfo[] SensorList { get; set; }
  }
}
