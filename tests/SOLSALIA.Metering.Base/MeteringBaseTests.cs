/*
 * Tests the text forms of the metering base models, the message of ParameterTypeException and the
 * JSON form of DeviceActionType.
 */
using System;
using Newtonsoft.Json;
using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Base.Data;
using SOLSALIA.Metering.Base.Driver;
using SOLSALIA.Metering.Base.Driver.Exceptions;
using SOLSALIA.Metering.Obis;
using Xunit;

namespace Tests.MeteringBase
{
    public class MeteringBaseTests
    {
        [Fact]
        public void ModelsAsText()
        {
            var register = new RegisterValue { Id = new ObisId(1, 0, 1, 8, 0, 255), Value = 12.5m, Unit = Unit.WattHour, Timestamp = new DateTime(2024, 1, 2, 3, 4, 5), DeviceStatus = "ok" };
            // ToString gives the OBIS id with *255 for the last group, the value, the unit name, a
            // yyyy-MM-dd HH:mm:ss timestamp and the status.
            Assert.Equal("1-0:1.8.0*255, 12.5, WattHour 2024-01-02 03:04:05 ok", register.ToString());

            var value = new TimeSeriesValue { Timestamp = new DateTime(2024, 1, 2), DeviceTime = new DateTime(2024, 1, 1), Value = 3m, Status = TimeSeriesValueStatus.Valid };
            // The status prints as its number (Valid gives 0), while the unit above prints as its
            // name.
            Assert.Equal("2024-01-02 00:00:00 (2024-01-01 00:00:00): 3, 0", value.ToString());

            Assert.Equal("Expected String: too long", new ParameterTypeException(DeviceParameterType.String, "too long").Message);
            // The enum goes to and from JSON by name, not by number.
            Assert.Equal("\"ReadList\"", JsonConvert.SerializeObject(DeviceActionType.ReadList));
            Assert.Equal(DeviceActionType.ReadParam, JsonConvert.DeserializeObject<DeviceActionType>("\"ReadParam\""));
        }
    }
}
