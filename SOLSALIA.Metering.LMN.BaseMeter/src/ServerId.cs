/*
 * Wraps a 10-byte server identifier. The default constructor sets byte 0 to 10. Byte 1 is Type,
 * bytes 2–4 hold three ASCII vendor characters, byte 5 is the production block and bytes 6–9 are a
 * big-endian number. All properties read and write the one array in place, and ToBytes returns
 * that same array.
 */
using System;
using System.Linq;
using System.Text;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
	public class ServerId
	{
		readonly byte[] id;

		/// <summary>
		/// Keeps the caller's array, not a copy, so later edits on either side are shared.
		/// </summary>
		public ServerId(byte[] newServerId) {
			if (newServerId.Length != 10) {
				throw new ArgumentOutOfRangeException();
			}

			id = newServerId;
		}

		public ServerId() {
			id = new byte[10];
			id[0] = 10;
			Type = 1;
			VendorName = "DRX";
			ProductionBlock = 1;
			Number = 1;
		}

		public byte Type {
			get {
				return id[1];
			}
			set {
				id[1] = value;
			}
		}

		public byte ProductionBlock {
			get {
				return id[5];
			}
			set {
				id[5] = value;
			}
		}

		public string VendorName {
			get {
				return Encoding.ASCII.GetString(id.Skip(2).Take(3).ToArray());
			}
			set {
				var bytes = Encoding.ASCII.GetBytes(value);
				if (bytes.Length != 3) {
					throw new ArgumentOutOfRangeException("Vendor name has to have length 3");
				}
				bytes.CopyTo(id, 2);
			}
		}

		public int Number {
			get {
				// Reverses bytes 6–9 so that BitConverter on a little-endian host reads them
				// big-endian; e.g. 00 00 00 01 gives 1.
				return BitConverter.ToInt32(id.Skip(6).Reverse().ToArray(), 0);
			}
			set {
				if (value > 99999999) {
					throw new ArgumentOutOfRangeException();
				}

				var bytes = BitConverter.GetBytes(value).Reverse().ToArray();
				bytes.CopyTo(id, 6);
			}
		}

		public override string ToString() {
			// The default instance prints as "1-DRX-001-00000001".
			return string.Format("{0}-{1}-{2:D3}-{3:D8}", Type, VendorName, ProductionBlock, Number);
		}

		public byte[] ToBytes() {
			return id;
		}
	}
}
