namespace SOLSALIA.Metering.Obis
{
    using System;

    /// <summary>
    /// Type providing the possible OBIS ID members.
    /// </summary>
    [Flags]
    public enum ObisIdMembers
    {
        /// <summary>
        /// The medium.
        /// </summary>
        A = 0x0000001,

        /// <summary>
        /// The channel.
        /// </summary>
        B = 0x0000002,

        /// <summary>
        /// The measurand.
        /// </summary>
        C = 0x0000004,

        /// <summary>
        /// The measurement mode.
        /// </summary>
        D = 0x0000008,

        /// <summary>
        /// The tariff.
        /// </summary>
        E = 0x0000010,

        /// <summary>
        /// The pre-value.
        /// </summary>
        F = 0x0000020,

        /// <summary>
        /// The medium.
        /// </summary>
        Medium = A,

        /// <summary>
        /// The channel.
        /// </summary>
        Channel = B,

        /// <summary>
        /// The measurand.
        /// </summary>
        Measurand = C,

        /// <summary>
        /// The measurement mode.
        /// </summary>
        MeasurementMode = D,

        /// <summary>
        /// The tariff.
        /// </summary>
        Tariff = E,

        /// <summary>
        /// The pre-value.
        /// </summary>
        PreValue = F,

        /// <summary>
        /// The extended members.
        /// </summary>
        CDE = C | D | E,

        /// <summary>
        /// The basic members.
        /// </summary>
        ABCD = A | B | C | D,

        /// <summary>
        /// The basic extended members.
        /// </summary>
        ABCDE = A | B | C | D | E,

        /// <summary>
        /// Contains the id members.
        /// </summary>
        ABCDF = A | B | C | D | F,

        /// <summary>
        /// All the OBIS id members.
        /// </summary>
        ALL = A | B | C | D | E | F,

        /// <summary>
        /// The standard type.
        /// </summary>
        AllButPreValue = A | B | C | D | E,

        /// <summary>
        /// The short type.
        /// </summary>
        Short = C | D | E | F
    }
}
