/*
 * Decodes one frame's byte array into meter id, medium, qualifier and a list of RegisterValue
 * entries. The constructor splits off the value bytes after the first five, and Medium and the
 * qualifier properties are recomputed from HeaderRaw on each access. GetRegisterValues reads
 * consecutive 4-byte slices of ValuesRaw, one per register the qualifier announces, and passes
 * each with its index to RegisterValue for naming and scaling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LoRaLib;
using Serilog;


namespace SolsaliaFrameParser
{
	public class SolsaliaResult : SolsaliaResultBase
	{
		
		public SolsaliaResult()
		{

		}

		public SolsaliaResult(Serilog.Core.Logger log, byte[] data) : base(log, data) {
			// Byte 0 and the four meter-id bytes (1 to 4) are skipped, so value bytes start at
			// offset 5.
			this.ValuesRaw = this.data.Skip(5).ToArray();
		}

		public byte[] MeterIdRaw => data.Skip(1).Take(4).ToArray();

		public byte[] ValuesRaw { get; set; }

		/// <summary>
		/// Masks HeaderRaw with Mask.b5_3 and shifts right by 3 so the masked field starts at bit 0
		/// before the cast; the qualifier properties below mask with Mask.b2_0 and do not shift.
		/// </summary>
		public override Medium Medium =>(Medium)((this.HeaderRaw & (byte)Mask.b5_3) >> 3);

		/// <summary>
		/// Pads to eight digits, so an id of 1234 becomes "00001234".
		/// </summary>
		public override string MeterId => MeterIdRaw.ConvertToUint(4).ToString("00000000");

		/// <summary>
		/// Not read from the frame: each access returns the current UTC time, so registers built in
		/// one call can differ slightly in Timestamp.
		/// </summary>
		public override DateTime Time => DateTime.UtcNow;

		/// <summary>
		/// Each qualifier property reinterprets the same header bits under a different enum; only
		/// the one matching Medium is meaningful.
		/// </summary>
		public QualifierElectricity QualifierElectricity =>(QualifierElectricity)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierGas QualifierGas => (QualifierGas)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierHeat QualifierHeat => (QualifierHeat)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierWater QualifierWater => (QualifierWater)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierHotWater QualifierHotWater => (QualifierHotWater)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierHeatCostAllocator QualifierHeatCostAllocator => (QualifierHeatCostAllocator)(this.HeaderRaw & (byte)Mask.b2_0);
		public QualifierTemperature QualifierTemperature => (QualifierTemperature)(this.HeaderRaw & (byte)Mask.b2_0);

		public override List<RegisterValue> GetRegisterValues()
		{
			List<RegisterValue> registerValues = new List<RegisterValue>();

			try {
				switch (this.Medium)
				{
					case Medium.None:
						break;
					case Medium.Electricity:
						switch (this.QualifierElectricity)
						{
							case QualifierElectricity.None:
								break;

							case QualifierElectricity._1_8_0:
							case QualifierElectricity._2_8_0:
								// 1.8.0 and 2.8.0 frames carry a single value, taken from the
								// first four value bytes.
								var val = this.ValuesRaw.Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 0, val, this.Time));
								break;

							case QualifierElectricity._1_8_1__1_8_2:
							case QualifierElectricity._1_8_0__2_8_0:
								var v1 = this.ValuesRaw.Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 0, v1, this.Time));
								var v2 = this.ValuesRaw.Skip(4).Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 1, v2, this.Time));
								break;

							// Three values at offsets 0, 4 and 8, indexed 0 to 2, so RegisterValue
							// names them 1.8.1, 1.8.2 and 2.8.0.
							case QualifierElectricity._1_8_1__1_8_2__2_8_0:
								var w1 = this.ValuesRaw.Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 0, w1, this.Time));

								var w2 = this.ValuesRaw.Skip(4).Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 1, w2, this.Time));
                                                                 
                                var w3 = this.ValuesRaw.Skip(8).Take(4).ToArray().ConvertToUint(4);
								registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierElectricity, 2, w3, this.Time));
								break;

							// Reached by _LoadProfile (7) and unassigned codes; the throw is
							// caught below, so the caller receives an empty list.
							default:
								throw new ArgumentOutOfRangeException();
						}
						break;
					case Medium.Gas:
						{
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierGas, 0, val, this.Time));
						}
						break;
					case Medium.Heat:
						{
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierHeat, 0, val, this.Time));
						}
						break;
					case Medium.Hotwater:
						{
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierHotWater, 0, val, this.Time));
						}
						break;
					case Medium.Water:
						{
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierWater, 0, val, this.Time));
						}
						break;
					case Medium.HeatCostAllocator:
						{
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToUint(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierHeatCostAllocator, 0, val, this.Time));
						}
						break;
					case Medium.Temperature:
						{
							// Read as signed so negative temperatures keep their sign, and handed
							// to the int overload of RegisterValue.
							var val = this.ValuesRaw.Skip(0).Take(4).ToArray().ConvertToInt(4);
							registerValues.Add(new RegisterValue(this.Medium, (byte)this.QualifierTemperature, 0, val, this.Time));
						}
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

			} catch (Exception e) {
				// Any exception, from this switch or from RegisterValue, is only written to Trace;
				// registers added before it are still returned.
				Trace.WriteLine(e.Message);
			}

			return registerValues;
		}

	}
}
