namespace SOLSALIA.Metering.Obis
{
    /// <summary>
    /// Enumeration with known medium types.
    /// </summary>
    public enum ObisMedium : byte
    {
        /// <summary>
        /// Abstract objects.
        /// </summary>
        Abstract = 0,

        /// <summary>
        /// Electricity.
        /// </summary>
        Electricity = 1,

        /// <summary>
        /// Heat Cost Allocator, see <see href="http://en.wikipedia.org/wiki/Heat_cost_allocator"/>.
        /// </summary>
        HeatCostAllocator = 4,

        /// <summary>
        /// Cooling.
        /// </summary>
        Cooling = 5,

        /// <summary>
        /// Heat.
        /// </summary>
        Heat = 6,

        /// <summary>
        /// Gas.
        /// </summary>
        Gas = 7,

        /// <summary>
        /// The cold water.
        /// </summary>
        WaterCold = 8,

        /// <summary>
        /// The hot water.
        /// </summary>
        WaterHot = 9,

        /// <summary>
        /// Communication.
        /// </summary>
        Communication = 14
    }
}
