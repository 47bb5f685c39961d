namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
	using Org.BouncyCastle.Crypto.Engines;
	using Org.BouncyCastle.Crypto.Macs;
	using Org.BouncyCastle.Crypto.Parameters;
	public static class SymKeyCalculation
	{
		public static byte[] Calc(byte[] currentMeterKey, byte[] z1)
		{
			// Both inputs must be exactly 16 bytes, an AES-128 key and one CMAC block. Anything
			// else yields null, not an exception.
			if (currentMeterKey == null ||
				currentMeterKey.Length != 0x10 ||
				z1 == null ||
				z1.Length != 0x10)
			{
				return null;
			}

			var mac = new CMac(new AesEngine());
			mac.Init(new KeyParameter(currentMeterKey)); 
			mac.BlockUpdate(z1, 0, 0x10);
			var z2 = new byte[0x10];
			mac.DoFinal(z2, 0);

			return z2;
		}

		/// <summary>
		/// Derives the key of one Sym message from the meter key: AES-CMAC over the key type and the transmission counter
		/// (type, eleven zero bytes, counter big-endian).
		/// </summary>
		public static byte[] Derive(byte[] meterKey, SymMessages.CmacType type, uint transmissionCounter)
		{
			var z1 = new byte[0x10];
			z1[0] = (byte)type;
			// The counter goes big-endian into bytes 12 to 15 and bytes 1 to 11 stay zero. For
			// example, counter 0x00000102 gives z1[14] = 0x01 and z1[15] = 0x02.
			z1[12] = (byte)(transmissionCounter >> 24);
			z1[13] = (byte)(transmissionCounter >> 16);
			z1[14] = (byte)(transmissionCounter >> 8);
			z1[15] = (byte)transmissionCounter;
			return Calc(meterKey, z1);
		}
	}
}
