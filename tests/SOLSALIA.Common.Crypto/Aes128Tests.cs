/*
 * Tests the AES-128 helpers: CBC encryption is checked by decrypting with the framework's Aes, and
 * CMAC against fixed tags.
 */
using System;
using System.Security.Cryptography;
using SOLSALIA.Common.Crypto;
using Xunit;

namespace Tests.Crypto
{
    public class Aes128Tests
    {
        [Fact]
        public void CbcEncryptDecryptsBack()
        {
            var key = Convert.FromHexString("000102030405060708090A0B0C0D0E0F");
            var iv = Convert.FromHexString("F0E0D0C0B0A090807060504030201000");
            var plain = Convert.FromHexString("00112233445566778899AABBCCDDEEFF00112233445566778899AABBCCDDEEFF");

            // Two 16-byte blocks in, and the framework decrypts them back with PaddingMode.None,
            // so Encrypt adds no padding.
            var cipher = Aes128.Encrypt(key, iv, plain);

            Assert.NotEqual(plain, cipher);
            using var aes = Aes.Create();
            aes.Key = key;
            Assert.Equal(plain, aes.DecryptCbc(cipher, iv, PaddingMode.None));
        }

        [Fact]
        public void CmacMatchesRfc4493()
        {
            var key = Convert.FromHexString("2B7E151628AED2A6ABF7158809CF4F3C");
            // Covers the empty message, which is processed as a padded last block, and one full
            // block.
            Assert.Equal("BB1D6929E95937287FA37D129B756746", Convert.ToHexString(Aes128.Cmac(key, new byte[0])));
            Assert.Equal("070A16B46B4D4144F79BDD9DD04A287C",
                Convert.ToHexString(Aes128.Cmac(key, Convert.FromHexString("6BC1BEE22E409F96E93D7E117393172A"))));
        }
    }
}
