namespace SOLSALIA.Metering.LMN.BaseMeter.SymMessages
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using Org.BouncyCastle.Crypto.Engines;
	using Org.BouncyCastle.Crypto.Macs;
	using Org.BouncyCastle.Crypto.Paddings;
	using Org.BouncyCastle.Crypto.Parameters;

	/// <summary>
	/// SymMessages in communication with smart meter
	/// </summary>
	public class SymMessageFrame
	{
		/// <summary>
		/// 25 = 1 command byte + 4 length bytes + 4 counter bytes + 16 MAC bytes. This is a frame
		/// without an encrypted payload.
		/// </summary>
		private readonly long BasicMessageLength = 25; //  0x19

		public SymMessageFrame()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymMessageFrame"/> class.
		/// </summary>
		/// <param name="input">input message</param>
		/// <param name="macKeyFunc">function to get mac key</param>
		/// <param name="decKeyFunc">function for decryption key</param>
		public SymMessageFrame(byte[] input, Func<uint, byte[]> macKeyFunc, Func<uint, byte[]> decKeyFunc = null)
		{
			#region input parameter validation
			if (input == null)
			{
				throw new ArgumentNullException("No data input");
			}

			if (input.Length < this.BasicMessageLength)
			{
				throw new ArgumentOutOfRangeException("input length has to be greater than 0x19");
			}
			#endregion

			this.Command = input[0];
			// Length comes from the frame header, not from input.Length; it decides whether an
			// encrypted part is present.
			this.Length = BitConverterReverse.ToUInt32(input, 1);
			this.TransmissionCounter = BitConverterReverse.ToUInt32(input, 5);

			long encLength = 0;
			// The decryption key function is required only when the header says a payload follows
			// the 25 fixed bytes.
			if (this.Length > this.BasicMessageLength)
			{
				// message contains enc bytes
				encLength = this.Length - this.BasicMessageLength;

				var encBytes = new byte[encLength];
				Array.Copy(input, 9, encBytes, 0, input.Length - this.BasicMessageLength);

				#region input parameter validation
				if (decKeyFunc == null)
				{
					throw new ArgumentNullException("encKeyFunc");
				}
				#endregion

				// Decrypt enc bytes
				var decKey = decKeyFunc(this.TransmissionCounter);
				// After this call EncBytes holds the decrypted bytes with the padding removed, not
				// the received ciphertext.
				this.Decrypt(decKey, encBytes);
			}
			else
			{
				this.EncBytes = new byte[0];
			}
			// Mac handling

			var macBytes = new byte[input.Length - 9 - encLength];
			// Whatever follows the header and the encrypted part is taken as the received MAC.
			Array.Copy(input, 9 + encLength, macBytes, 0, input.Length - 9 - encLength);

			#region input parameter validation
			if (macKeyFunc == null)
			{
				throw new ArgumentNullException("macKeyFunc");
			}
			#endregion
			var key = macKeyFunc(this.TransmissionCounter);
			// The MAC is recomputed over the raw received bytes except the trailing 16, not over
			// re-encoded fields.
			this.CalcMac(input, key);

			if (!this.MacBytes.SequenceEqual(macBytes))
			{
				throw new Exception("Mac not correct");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SymMessageFrame"/> class.
		/// </summary>
		public SymMessageFrame(SymMessageCommand command, uint transmissionCounter, byte[] rawData, Func<byte[]> macKeyFunc, Func<byte[]> encKeyFunc = null)
		{
			this.Command = (byte)command;
			this.TransmissionCounter = transmissionCounter;

			// The encryption key function is needed only when there is payload; an empty payload
			// gives an empty EncBytes.
			if (rawData != null && rawData.Length != 0)
			{
				#region input parameter validation
				if (encKeyFunc == null)
				{
					throw new ArgumentNullException("encKeyFunc");
				}
				#endregion

				// Enc Key
				var encKey = encKeyFunc();
				this.Encrypt(encKey, rawData);
			}
			else
			{
				this.EncBytes = new byte[0];
			}

			#region input parameter validation
			if (macKeyFunc == null)
			{
				throw new ArgumentNullException("macKeyFunc");
			}
			#endregion
			// Calc Mac
			var key = macKeyFunc();
			// Length must be set before CalcMac because it is part of the MAC input. For example,
			// 10 raw bytes pad to 16, giving 9 + 16 + 16 = 41.
			this.Length = 9 + (uint)this.EncBytes.Length + 0x10;
			this.CalcMac(key);
		}

		#region Properties
		public byte Command { get; set; }

		public uint Length { get; set; }

		public uint TransmissionCounter { get; set; }

		/// <summary>
		/// Enc Bytes
		/// </summary>
		public byte[] EncBytes { get; set; }

		/// <summary>
		/// MAC Bytes
		/// </summary>
		public byte[] MacBytes { get; set; }
		#endregion

		#region msg funcionality
		/// <summary>
		/// Calculates the mac.
		/// </summary>
		/// <param name="key">key to use for calculation</param>
		public void CalcMac(byte[] key)
		{
			// The MAC input is command, length, counter and ciphertext. The integers have their
			// bytes reversed from BitConverter's host order, so they go most significant byte
			// first on little-endian hosts.
			var inputBytes = new List<byte>() { this.Command };
			inputBytes.AddRange(BitConverter.GetBytes(this.Length).Reverse());
			inputBytes.AddRange(BitConverter.GetBytes(this.TransmissionCounter).Reverse());
			if (this.EncBytes != null && this.EncBytes.Length != 0)
			{
				inputBytes.AddRange(this.EncBytes);
			}

			this.MacBytes = Cmac(key, inputBytes.ToArray());
		}

		public void CalcMac(byte[] input, byte[] key)
		{
			this.MacBytes = Cmac(key, input.Take(input.Length - 0x10).ToArray());
		}

		public static byte[] Cmac(byte[] key, byte[] inputBytes)
		{
			// AES-CMAC with a 16-byte tag; the key must be a valid AES key length.
			var mac = new CMac(new AesEngine());
			mac.Init(new KeyParameter(key));
			inputBytes.ToList().ForEach(mac.Update);

			var result = new byte[0x10];
			mac.DoFinal(result, 0);

			Trace.WriteLine("MAC: " + BitConverter.ToString(result.ToArray()));

			return result;
		}

		/// <summary>
		/// Converts message to byte array
		/// </summary>
		/// <returns>message as byte array</returns>
		public byte[] ToByteArray()
		{
			var frameBytes = new List<byte>() { this.Command };
			// The length is recomputed from EncBytes rather than taken from the Length property.
			var length = 9 + this.EncBytes.Length + 0x10;
			frameBytes.AddRange(BitConverter.GetBytes(length).Reverse());
			frameBytes.AddRange(BitConverter.GetBytes(this.TransmissionCounter).Reverse());
			frameBytes.AddRange(this.EncBytes);
			frameBytes.AddRange(this.MacBytes);
			return frameBytes.ToArray();
		}

		/// <summary>
		/// Encrypts the enc bytes.
		/// </summary>
		/// <param name="key">key to encrypt enc bytes</param>
		/// <param name="inputBytes">encryption bytes</param>
		public void Encrypt(byte[] key, byte[] inputBytes)
		{
			// Padding always adds 1 to 16 bytes, so the loop below sees only whole 16-byte blocks.
			AddBsiPadding(ref inputBytes);

			var aesEngine = new AesEngine();
			aesEngine.Init(true, new KeyParameter(key));

			var outputBytes = new byte[inputBytes.Length];
			// The chaining block starts as zeros, and both sides must start from the same value.
			var iv = new byte[aesEngine.GetBlockSize()];

			for (var i = 0; i < inputBytes.Length / aesEngine.GetBlockSize(); i++)
			{
				var index = i * aesEngine.GetBlockSize();

				var inputXorIvBytes = new byte[aesEngine.GetBlockSize()];

				for (int j = 0; j < aesEngine.GetBlockSize(); j++)
				{
					// CBC step: each plaintext block is XORed with the previous ciphertext block
					// before encryption.
					inputXorIvBytes[j] = (byte)(inputBytes[index + j] ^ iv[j]);
				}

				aesEngine.ProcessBlock(inputXorIvBytes, 0, outputBytes, index);

				for (int j = 0; j < aesEngine.GetBlockSize(); j++)
				{
					iv[j] = outputBytes[index + j];
				}
			}

			Trace.WriteLine("ENC: " + BitConverter.ToString(outputBytes.ToArray()));

			//assign enc bytes
			this.EncBytes = outputBytes;
		}

		/// <summary>
		/// Decrypts the enc bytes
		/// </summary>
		/// <param name="key">key for decryption</param>
		/// <param name="inputBytes">bytes to decrypt</param>
		public void Decrypt(byte[] key, byte[] inputBytes)
		{
			var aesEngine = new AesEngine();
			aesEngine.Init(false, new KeyParameter(key));

			var outputBytes = new byte[inputBytes.Length];
			var iv = new byte[aesEngine.GetBlockSize()];

			// Integer division skips any trailing partial block; those output bytes stay zero.
			for (var i = 0; i < inputBytes.Length / aesEngine.GetBlockSize(); i++)
			{
				var index = i * aesEngine.GetBlockSize();

				var inputXorIvBytes = new byte[aesEngine.GetBlockSize()];

				aesEngine.ProcessBlock(inputBytes, index, inputXorIvBytes, 0);

				for (int j = 0; j < aesEngine.GetBlockSize(); j++)
				{
					outputBytes[index + j] = (byte)(inputXorIvBytes[j] ^ iv[j]);
				}

				for (int j = 0; j < aesEngine.GetBlockSize(); j++)
				{
					// The chain uses the received ciphertext block, not the decrypted one.
					iv[j] = inputBytes[index + j];
				}
			}

			RemoveBsiPadding(ref outputBytes);

			Trace.WriteLine("ENC: " + BitConverter.ToString(outputBytes.ToArray()));

			//assign enc bytes
			this.EncBytes = outputBytes;
		}

		/// <summary>
		/// Removes the bsi padding on given input bytes
		/// </summary>
		/// <param name="data">data without bsi padding if exist bsi padding</param>
		private static void RemoveBsiPadding(ref byte[] data)
		{
			// The last byte gives the pad count; for example, 0x0B drops 11 bytes. A count larger
			// than the data makes Array.Resize throw.
			var paddingLength = data[data.Length - 1];
			Array.Resize(ref data, data.Length - paddingLength);
		}

		/// <summary>
		/// Adds the BSI padding on given input bytes
		/// </summary>
		/// <param name="data">input bytes</param>
		private static void AddBsiPadding(ref byte[] data)
		{
			var dataLength = data.Length;
			// For example, 5 bytes get 11 bytes of padding, and 16 bytes get a full extra block of
			// 16.
			var paddingLength = 0x10 - (dataLength % 0x10);
			var x923Padding = new X923Padding();
			Array.Resize(ref data, (data.Length + paddingLength));
			// X9.23 padding writes the pad count into the final byte.
			x923Padding.AddPadding(data, data.Length - paddingLength);
		}
		#endregion
	}
}
