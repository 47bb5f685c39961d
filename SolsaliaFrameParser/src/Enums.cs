/*
 * Numeric codes for the frame kinds, the metering medium taken from a frame header, and one
 * qualifier enum per medium that says which registers a frame's value bytes hold; RegisterValue
 * and SolsaliaResult switch on these values.
 */
namespace SolsaliaFrameParser {
    public enum SolsaliaFrameType {
        FrameTypeMeterReadingMessage = 0,
        FrameTypeStatusMessage = 1,
        FrameTypeRawSerial = 2,
        FrameTypeIec1107 = 3,
        FrameTypeUnknown = 4,
    }

    public enum Medium { // Header 6.5.1
        HeatCostAllocator = 0x00, Temperature = 0x01, 
        Electricity = 0x02, Gas = 0x03, Heat = 0x04, 
        Hotwater = 0x06, Water = 0x07, None = 0x08, 
        Status = 200, Undefined = 0xFF
    }


    // DataCodingByte1

    public enum QualifierElectricity {
        /// <summary>
        /// Code 0x03 has no member here; a header holding it still casts, then reaches the throwing
        /// default branches in RegisterValue and SolsaliaResult.
        /// </summary>
        None = 0x00,
        _1_8_0 = 0x01, // Value 1.8.0
        _1_8_1__1_8_2 = 0x02, // Value is 8.1 and contains 1.8.1 / 1.8.2 (Day/Night)
        _1_8_0__2_8_0 = 0x04, // Value is 6.1 and contains 1.8.0 and 2.8.0
        _2_8_0 = 0x05, // Value 2.8.0
        _1_8_1__1_8_2__2_8_0 = 0x06, // Value is 13.1 and contains 1.8.1 / 1.8.2 and 2.8.0
        /// <summary>
        /// Value 7; RegisterValue names each register of this kind from its index, so index 3
        /// becomes "3.5".
        /// </summary>
        _LoadProfile = 0b111,
    }

    public enum QualifierGas {
        None = 0x00,
        Volume = 0x01,
    }

    public enum QualifierHeat {
        None = 0x00, Energy = 0x01,
    }

    public enum QualifierWater {
        None = 0x00,
        Volume = 0x01,
    }

    public enum QualifierHotWater {
        None = 0x00,
        Tbd = 255,
    }
	
	 public enum QualifierHeatCostAllocator {
        None = 0x00,
        TotalizerOfHeating = 0x01,
    }
	
	public enum QualifierTemperature {
        None = 0x00,
        DegreeCelcius = 0x01,
    }
}
