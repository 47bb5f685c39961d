/*
 * Holds one register's OBIS id, category and device class; Index is not set by the constructor and
 * stays 0 until assigned.
 */
namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    using SOLSALIA.Metering.Obis;

    public class RegisterInfo
    {
        public RegisterInfo(ObisId id, RegisterCategory category, DeviceClass deviceClass)
        {
            this.Id = id;
            this.Category = category;
            this.DeviceClass = deviceClass;
        }

        public ObisId Id { get; set; }

        public DeviceClass DeviceClass { get; set; }

        public RegisterCategory Category { get; set; }

        public int Index { get; set; }
    }
}
