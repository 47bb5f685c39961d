namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
	using Org.BouncyCastle.Crypto.Engines;
	using Org.BouncyCastle.Crypto.Macs;
	using Org.BouncyCastle.Crypto.Parameters;
	public static class SymKeyCalculation
	{
		public static byte[] Calc(byte[] currentMeterKey, byte[] z1)
		{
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
	}
}
