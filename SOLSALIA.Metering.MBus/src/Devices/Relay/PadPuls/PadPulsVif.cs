namespace SOLSALIA.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    ///     VIF values for a PadPuls MBus-Relay
    /// </summary>
    public enum PadPulsVif : byte
    {
        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 mWh [E2/10-3Wh]
        /// </summary>
        MilliWattHours1 = 0x00,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 mWh [E2/10-2Wh]
        /// </summary>
        MilliWattHours10 = 0x01,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 100 mWh [E2/10-1Wh]
        /// </summary>
        MilliWattHours100 = 0x02,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 Wh [E3/100Wh]
        /// </summary>
        WattHours1 = 0x03,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 Wh [E3/101Wh]
        /// </summary>
        WattHours10 = 0x04,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 100 Wh [E3/102Wh]
        /// </summary>
        WattHours100 = 0x05,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 kWh [E3/103Wh]
        /// </summary>
        KiloWattHours1 = 0x06,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 kWh [E3/104Wh]
        /// </summary>
        KiloWattHours10 = 0x07,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 J [E2/100J]
        /// </summary>
        Joule1 = 0x08,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 J [E2/101J]
        /// </summary>
        Joule10 = 0x09,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 100 J [E2/102J]
        /// </summary>
        Joule100 = 0x0A,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 kJ [E2/103J]
        /// </summary>
        KiloJoule1 = 0x0B,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 kJ [E2/104J]
        /// </summary>
        KiloJoule10 = 0x0C,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 100 kJ [E2/105J]
        /// </summary>
        KiloJoule100 = 0x0D,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 1 MJ [E3/102J]
        /// </summary>
        MegaJoule1 = 0x0E,

        /// <summary>
        ///     Port 1..4 Ó Wirkarbeit Ó Zählerstand 10 MJ [E3/103J]
        /// </summary>
        MegaJoule10 = 0x0F,

        /// <summary>
        ///     Port 1..4 – Volumen – Zählerstand 1 ml
        /// </summary>
        MilliLiter1 = 0x10,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 10 ml
        /// </summary>
        MilliLiter10 = 0x11,

        /// <summary>
        ///     Port 1..4 Ó Volulmen Ó Zählerstand 100 ml
        /// </summary>
        MilliLiter100 = 0x12,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 1 l
        /// </summary>
        Liter1 = 0x13,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 10 l
        /// </summary>
        Liter10 = 0x14,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 100 l [E-2/1000 cub.m.]
        /// </summary>
        Liter100 = 0x15,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 1 m3 [E-3/1000 cub.m.]
        /// </summary>
        CubicMeter1 = 0x16,

        /// <summary>
        ///     Port 1..4 Ó Volumen Ó Zählerstand 10 m3 [E-2/1000 cub.m.]
        /// </summary>
        CubicMeter10 = 0x17,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 1 g [E-3/10 kg.]
        /// </summary>
        Gram1 = 0x18,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 10 g [E-2/10 kg.]
        /// </summary>
        Gram10 = 0x19,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 100 g [E-2/10 kg.]
        /// </summary>
        Gram100 = 0x1A,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 1 kg [E-3/10 kg.]
        /// </summary>
        KiloGram1 = 0x1B,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 10 kg [E-2/1000 kg.]
        /// </summary>
        KiloGram10 = 0x1C,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 100 kg [E-1/1000 kg.]
        /// </summary>
        KiloGram100 = 0x1D,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 1 t [E0/1000 kg.]
        /// </summary>
        Ton1 = 0x1E,

        /// <summary>
        ///     Port 1..4 Ó Masse Ó Zählerstand 10 t [E1/1000 kg.]
        /// </summary>
        Ton10 = 0x1F,

        /// <summary>
        ///     Port 1..4 – HCA Ò Zählerstand HCA unskaliert [E-3/HCA]
        /// </summary>
        HeatCostAllocator = 0x6E,

        /// <summary>
        ///     Any VIF
        /// </summary>
        AnyVif = 0x7E,
    }
}
