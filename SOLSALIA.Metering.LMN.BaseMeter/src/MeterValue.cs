/*
 * Holds the result of reading one register: its ObisId, a result code and a list of SML Tree
 * nodes. Node 0 carries the raw value, and for scaled numbers node 1 carries a CosemScalerUnit.
 * The scalar constructors wrap the value in a one-node list with ResultCode Ok, while the
 * ResultCode constructor leaves the list empty. The typed getters cast node 0 with `as`, so a type
 * mismatch yields null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SOLSALIA.Common.Units;
using SOLSALIA.Metering.Obis;
using SOLSALIA.Metering.Sml.ComplexTypes;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public class MeterValue
	{
		public MeterValue(object value, ObisId registerId) {
			RegisterId = registerId;
			SetValue(value);
		}

		public MeterValue(Byte value, ObisId registerId) {
			RegisterId = registerId;
			SetValue(value);
		}

		public MeterValue(UInt64 value, ObisId registerId) {
			RegisterId = registerId;
			SetValue(value);
		}

		public MeterValue(Byte[] value, ObisId registerId) {
			RegisterId = registerId;
			SetValue(value);
		}

		public MeterValue(Boolean value, ObisId registerId) {
			RegisterId = registerId;
			SetValue(value);
		}
	
		/// <summary>
		/// Replaces any list with a fresh one-node list, so a scalar value never carries a scaler
		/// or unit.
		/// </summary>
		private void SetValue(object value) {
			ResultCode = ResultCode.Ok;	
			valueList = new List<Sml.ComplexTypes.Tree>();
			valueList.Add(new Sml.ComplexTypes.Tree()); 
			valueList[0].Value = value;
		}

		/// <summary>
		/// The empty list makes every getter return null rather than index out of range.
		/// </summary>
		public MeterValue(ResultCode resultCode, ObisId registerId) {
			ResultCode = resultCode;
			RegisterId = registerId;
			valueList = new List<Sml.ComplexTypes.Tree>();
		}

		private List<Tree> valueList;

		/// <summary>
		/// Keeps the caller's list itself, so later changes to that list show up here.
		/// </summary>
		public MeterValue(List<Tree> list, ObisId registerId) {
			if (list == null)
				throw new ArgumentNullException("list");

			valueList = list;
			ResultCode = ResultCode.Ok;
			RegisterId = registerId;
		}

		public Boolean? GetAsBool() {
			if (valueList.Count < 1) return null;

			// An Int64 stored in node 0 gives null here, not false.
			return valueList[0].Value as Boolean?;
		}

		public Int64? GetAsLong() {
			if (valueList.Count < 1) return null;

			return valueList[0].Value as Int64?;
		}

		public UInt64? GetAsULong() {
			if (valueList.Count < 1) return null;

			return valueList[0].Value as UInt64?;
		}

		/// <summary>
		/// Unlike the typed getters, this one also tolerates a null list, which the ValueList
		/// setter can assign.
		/// </summary>
		public object GetValue() {
			if (valueList == null || valueList.Count == 0)
				return null;

			return valueList[0].Value;
		}

		public Boolean IsDecimal {
			get {
				return valueList.Count >= 2 && ((valueList[0].Value is Int64?) || (valueList[0].Value is UInt64?));
			}
		}

		public Decimal? GetAsDecimal() {
			if (valueList.Count < 2)
				return null;

			var scalerUnit = valueList[1].Value as CosemScalerUnit;
			if (scalerUnit == null)
				return null;

			// Tries Int64 first and then UInt64, converting whichever matches to double.
			var value = (Double?) (valueList[0].Value as Int64?) ?? (valueList[0].Value as UInt64?);
			if (value == null)
				return null;

			// Scales by a power of ten; e.g. raw 12345 with scaler -1 gives 1234.5.
			var floatValue = value * Math.Pow(10, scalerUnit.Scaler);
			return (Decimal) (Double) floatValue;
		}

		public CosemScalerUnit ScalerUnit {
			get {
				return valueList.Count >= 2 ? valueList[1].Value as CosemScalerUnit : null;
			}
		}

		public Byte[] GetAsByte() {
			if (valueList.Count > 0 && valueList[0].Value is Byte[])
				return valueList[0].Value as Byte[];
			return null;
		}

		public String GetAsString() {
			if (valueList.Count > 0 && valueList[0].Value is Byte[])
				return Encoding.UTF8.GetString(valueList[0].Value as Byte[]);
			return null;
		}

		public Unit? GetUnit() {
			if (valueList.Count > 1 && valueList[1].Value is CosemScalerUnit)
				return (valueList[1].Value as CosemScalerUnit).Unit;
			return null;
		}

		public ResultCode ResultCode { get; set; }

		public ObisId RegisterId { get; set; }

		public List<Tree> ValueList { get { return valueList; } set { valueList = value; } }

		public string RegisterToString() {
			string s = String.Format("Register {0}: ", RegisterId);
			return s + " Value: " + ValueToString();
		}

		public override String ToString() {
			// Renders the device ID register as a ServerId, whose constructor requires exactly 10
			// bytes.
			if (RegisterId == RegisterIds.DeviceId && ResultCode == ResultCode.Ok) {
				return new ServerId(GetAsByte()).ToString();
			}
			else {
				var s = String.Empty;
				return s + ValueToString();
			}
		}

		/// <summary>
		/// Order matters: an error code wins, then a value with a unit is shown scaled, then bytes,
		/// then a bool, then the raw value's own text.
		/// </summary>
		public String ValueToString(Boolean includeBytes = true) {
			if (ResultCode != ResultCode.Ok)
				return String.Format("ResultCode: {0}", ResultCode);
			else if (GetUnit() != null)
				return string.Format("{0} {1}", GetAsDecimal(), GetUnit());
			else if (GetAsByte() != null) {
				// The register's IsString flag chooses between ASCII text and hex; e.g. bytes 41
				// 42 give "AB (41-42)" when includeBytes is true.
				if (BaseMeterDevice.SupportedRegisters[RegisterId].IsString) {
					if (includeBytes)
						return Encoding.ASCII.GetString(GetAsByte()) + " (" + BitConverter.ToString(GetAsByte()) + ")";
					else
						return Encoding.ASCII.GetString(GetAsByte());
				}
				else
					return BitConverter.ToString(GetAsByte());
			}
			else if (GetAsBool() != null)
				return GetAsBool().ToString();
			else
				return (GetValue() == null ? string.Empty : GetValue().ToString());
		}

		/// <summary>
		/// Matches the first node whose name is exactly the two bytes 0 and index, so only the low
		/// 8 bits of index count; First throws when no node matches.
		/// </summary>
		public object GetByIndex(Int32 index) {
			return ValueList.First(c => c.NameAsBytes.SequenceEqual(new[] { (byte) 0, (byte) index })).Value;
		}

		/// <summary>
		/// Unboxing cast, so T must be the stored type exactly, e.g. Int64 and not Int32.
		/// </summary>
		public T GetByIndex<T>(Int32 index) {
			return (T) GetByIndex(index);
		}
	}
}
