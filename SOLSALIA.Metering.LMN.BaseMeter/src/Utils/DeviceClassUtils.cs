/*
 * Translates a raw device class identifier into the DeviceClass enum and tests whether a register
 * suits a device. ToDeviceClass compares the bytes against each DeviceClassIds constant in turn
 * and returns the class of the first exact match, or Unknown for null or unmatched input.
 * CompatibleRegister treats DeviceClass values as bit flags.
 */
namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
	using System.Linq;

	public static class DeviceClassUtils
	{
		public static DeviceClass ToDeviceClass(byte[] bytes)
		{
			// SequenceEqual throws on a null source, so null is mapped to Unknown before any
			// comparison.
			if (bytes == null)
			{
				return DeviceClass.Unknown;
			}

			// A match needs equal length and equal bytes in order, so a prefix or a longer array
			// with the same start does not match; if two constants held the same bytes, the
			// earlier check here would win.
			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpThreePhaseSocket))
			{
				return DeviceClass.SlpThreePhaseSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpThreePhaseThreePointFixed))
			{
				return DeviceClass.SlpThreePhaseThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmThreePhaseSocket))
			{
				return DeviceClass.RlmThreePhaseSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmThreePhaseThreePointFixed))
			{
				return DeviceClass.RlmThreePhaseThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmThreePhaseGridSocket))
			{
				return DeviceClass.RlmThreePhaseGridOptionSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmThreePhaseGridThreePointFixed))
			{
				return DeviceClass.RlmThreePhaseGridOptionThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpThreePhaseGridSocket))
			{
				return DeviceClass.SlpThreePhaseGridOptionSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpThreePhaseGridThreePointFixed))
			{
				return DeviceClass.SlpThreePhaseGridOptionThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpAcSocket))
			{
				return DeviceClass.SlpAcSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpAcThreePointFixed))
			{
				return DeviceClass.SlpAcThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmAcSocket))
			{
				return DeviceClass.RlmAcSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmAcThreePointFixed))
			{
				return DeviceClass.RlmAcThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmAcGridSocket))
			{
				return DeviceClass.RlmAcGridOptionSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterRlmAcGridThreePointFixed))
			{
				return DeviceClass.RlmAcGridOptionThreePointFixed;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpAcGridSocket))
			{
				return DeviceClass.SlpAcGridOptionSocket;
			}

			if (bytes.SequenceEqual(DeviceClassIds.BaseMeterSlpAcGridThreePointFixed))
			{
				return DeviceClass.SlpAcGridOptionThreePointFixed;
			}

			return DeviceClass.Unknown;
		}

		/// <summary>
		/// True when the two values share at least one set bit; a value with no bits set is
		/// compatible with nothing, itself included.
		/// </summary>
		public static bool CompatibleRegister(this DeviceClass deviceClass, DeviceClass registerClass)
		{
			return (deviceClass & registerClass) != 0;
		}
	}
}
