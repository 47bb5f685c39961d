/*
 * Holds one row of the register list: the id and category copied from the RegisterInfo, and the
 * value text read from the meter.
 */
namespace DRATEVEX.BaseMeter.View
{
    using SOLSALIA.Metering.LMN.BaseMeter.Utils;
    using SOLSALIA.Metering.Obis;
    using SOLSALIA.Metering.Obis.Labels;

    /// <summary>A register of the meter list with the value read.</summary>
    public class RegisterValue
    {
        public RegisterValue(RegisterInfo info, string value)
        {
            this.Id = info.Id;
            this.Category = info.Category;
            this.Value = value;
        }

        public ObisId Id { get; }

        public RegisterCategory Category { get; }

        /// <summary>
        /// Computed from the OBIS id by ToLabel on every get rather than stored.
        /// </summary>
        public string Description => this.Id.ToLabel();

        public string Value { get; }
    }
}
