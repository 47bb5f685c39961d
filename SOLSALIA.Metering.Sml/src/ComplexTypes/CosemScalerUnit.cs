using SOLSALIA.Common.Units;

namespace SOLSALIA.Metering.Sml.ComplexTypes
{
	/// <summary>
	/// Represents the SML_Scaler_Unit typ which contains information about value scaler and unit.
	/// </summary>
	public class CosemScalerUnit
	{
		/// <summary>
		/// Represents the exponent of the decadic factor 10^scaler which shall be used for the presentation of value
		/// </summary>
		public sbyte Scaler;
		/// <summary>
		/// Unit of the presented value once the scaler is applied.
		/// </summary>
		public Unit Unit;

		/// <summary>
		/// Example: scaler -2 with raw value 1234 presents as 12.34 in Unit.
		/// </summary>
		public CosemScalerUnit(sbyte scaler, Unit unit)
		{
			this.Scaler = scaler;
			this.Unit = unit;
		}
	}
}
