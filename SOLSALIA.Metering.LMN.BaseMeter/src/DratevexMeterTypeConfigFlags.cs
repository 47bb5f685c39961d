/*
 * Packs a meter's type configuration into the single byte Value. Bit 0 selects RLM when set and
 * SLP when clear, bits 1–2 hold the connection type, bit 3 marks tariff terminals and bit 4
 * auxiliary terminals. Each property reads or rewrites only its own bits, so the setters can run
 * in any order.
 */
using System;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public class DratevexMeterTypeConfigFlags
	{
		const int SlpRlmMask = 0x01;
		/// <summary>
		/// Covers bits 1 and 2 together, leaving values 0x00, 0x02, 0x04 and 0x06 for the
		/// connection type.
		/// </summary>
		const int ConnectionMask = 0x06;

		const int TariffTerminalsBit = 0x08;
		const int AuxiliaryTerminalsBit = 0x10;
		
		public Byte Value { get; set; }

		public Boolean Rlm {
			get {
				return (Value & SlpRlmMask) != 0;
			}
			set {
				if (value)
					Value |= SlpRlmMask;
				else
					Value &= unchecked((Byte) ~SlpRlmMask);
			}
		}

		/// <summary>
		/// Inverse view of the same bit as Rlm: setting Slp to true clears bit 0, which makes Rlm
		/// read false.
		/// </summary>
		public Boolean Slp {
			get {
				return (Value & SlpRlmMask) == 0;
			}
			set {
				if (!value)
					Value |= SlpRlmMask;
				else
					Value &= unchecked((Byte) ~SlpRlmMask);
			}
		}

		public DratevexMeterConnectionType ConnectionType {
			get {
				return (DratevexMeterConnectionType) (Value & ConnectionMask);
			}
			set {
				// Clears bits 1–2 and then ORs in the enum value unshifted, so it lands in those
				// bits only if its number is 0, 2, 4 or 6; e.g. Value 0x19 with value 4 gives
				// 0x1D.
				Value = (Byte) ((Value & ~ConnectionMask) | (int) value);
			}
		}

		public Boolean TariffTerminals {
			get {
				return (Value & TariffTerminalsBit) != 0;
			}
			set {
				if (value)
					Value |= TariffTerminalsBit;
				else
					Value &= unchecked((Byte) ~TariffTerminalsBit);
			}
		}

		public Boolean AuxiliaryTerminals {
			get {
				return (Value & AuxiliaryTerminalsBit) != 0;
			}
			set {
				if (value)
					Value |= AuxiliaryTerminalsBit;
				else
					Value &= unchecked((Byte) ~AuxiliaryTerminalsBit);
			}
		}

		public override string ToString() {
			return string.Format("{0}, Tariff terminals: {1}, Auxiliary terminals: {2}, {3}",
				Rlm ? "RLM" : "SLP", TariffTerminals, AuxiliaryTerminals, ConnectionType);
		}
	}
}
