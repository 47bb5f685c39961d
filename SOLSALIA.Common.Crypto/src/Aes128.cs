using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SOLSALIA.Common.Crypto
{
    /// <summary>
    /// Klasse für AES Verschlüsselung
    /// </summary>
    public class Aes128
    {
        /// <summary>
        /// Klartext mit AES 128 CBC verschlüsseln
        /// </summary>
        /// <param name="key">AES128 Key an den Länge 16 Bytes</param>
        /// <param name="iv">zufälliger Initialisierungsvektor an den Länge 16 Bytes</param>
        /// <param name="data">Klartext</param>
        /// <returns>verschlüsselter Datenstrom ohne iv und mac</returns>
        public static byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                var rm = new RijndaelManaged();
                rm.Mode = CipherMode.CBC;
                // With no padding, data must be a multiple of 16 bytes or FlushFinalBlock throws.
                rm.Padding = PaddingMode.None;
                rm.KeySize = 128;
                rm.Key = key;
                rm.IV = iv;
                using (var stream = new CryptoStream(ms, rm.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    stream.Write(data, 0, data.Length);
                    stream.FlushFinalBlock();
                    return ms.ToArray();
                }

            }
        }


        /// <summary>
        /// Berechnet den mac bestehend aus den Bytes starting mit iv + encrypted data mit Hilfe des AES 128 CMAC Algorithmus
        /// </summary>
        /// <param name="key">AES128 Key an den Länge 16 Bytes</param>        
        /// <param name="inputData">iv + encryptedData</param>        
        public static byte[] Cmac(byte[] key, byte[] inputData)
        {
            // Works on a copy so the XOR does not change the caller's array.
            byte[] msg = inputData.ToArray();
            // CBC over one block with a zero IV is plain AES of that block, so this is AES(key,
            // 0^128).
            byte[] l = Encrypt(key, new byte[16], new byte[16]);
            byte[] k1 = Rol(l);
            // Subkey rule: shift left by one bit, and if the dropped top bit was set, XOR 0x87
            // into the last byte.
            if ((l[0] & 0x80) == 0x80)
            {
                k1[15] ^= 0x87;
            }

            byte[] k2 = Rol(k1);
            if ((k1[0] & 0x80) == 0x80)
            {
                k2[15] ^= 0x87;
            }

            // Empty input takes the padding branch: one block 0x80 00..00, XORed with k2.
            if (msg.Length != 0 && (msg.Length % 16) == 0)
            {
                // Last block is complete block xor k1              
                for (int j = 0; j < k1.Length; j++)
                {
                    msg[msg.Length - 16 + j] ^= k1[j];
                }
            }
            else
            {
                // Last block is not complete block xor k2                
                byte[] padding = new byte[16 - (msg.Length % 16)];
                padding[0] = 0x80;
                msg = msg.Concat(padding.AsEnumerable()).ToArray();
                for (int j = 0; j < k2.Length; j++)
                {
                    msg[msg.Length - 16 + j] ^= k2[j];
                }
            }
            // CBC with a zero IV chains every block, so the last 16 bytes of the ciphertext are
            // the CMAC tag.
            byte[] encResult = Encrypt(key, new byte[16], msg);
            byte[] hash = new byte[16];
            Array.Copy(encResult, encResult.Length - hash.Length, hash, 0, hash.Length);

            return hash;
        }

        private static byte[] Rol(byte[] b)
        {
            byte[] r = new byte[b.Length];
            byte carry = 0;

            for (int i = b.Length - 1; i >= 0; i--)
            {
                ushort u = (ushort)(b[i] << 1);
                // The low bit of u is always 0, so adding the carry sets bit 0 without overflow.
                r[i] = (byte)((u & 0xff) + carry);
                carry = (byte)((u & 0xff00) >> 8);
            }

            return r;
        }
    }
}
