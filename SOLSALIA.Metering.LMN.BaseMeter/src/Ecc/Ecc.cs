/*
 * Verifies ECDSA signatures on the prime256v1 (NIST P-256) curve with BouncyCastle, taking either
 * raw 64-byte key and signature arrays or hex strings, and checks signed meter readings by
 * rebuilding the byte block that was signed. SignatureVerification picks a layout from the
 * reading's value count and packs the device id, times and register data into a block zero-padded
 * to 96 bytes. It then hands that block to a fresh Ecc, which SHA-256 hashes it and checks the r/s
 * pair against the X/Y public key. Each instance Verify overload runs under a lock on the Ecc
 * object, which also guards the shared hash instance.
 */
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using ECPoint = Org.BouncyCastle.Math.EC.ECPoint;

namespace SOLSALIA.Metering.LMN.BaseMeter.Ecc
{
    /// <summary>
    /// Only the hash field is state shared between Verify calls; signers and key parameters are
    /// rebuilt on each call.
    /// </summary>
    public class Ecc
    {
        /// <summary>
        /// Used by the byte-array Verify inside lock(this), so two threads never compute with it at
        /// once.
        /// </summary>
        private SHA256Managed hashAlgorithm;

        public ECPrivateKeyParameters PrivateKey { get; set; }

        public ECPublicKeyParameters PublicKey { get; set; }

        /// <summary>
        /// Returns the public point as 64 bytes, X then Y, each forced to exactly 32 big-endian
        /// bytes.
        /// </summary>
        public byte[] PublicKeyAsBytes
        {
            get
            {
                // BouncyCastle's ToByteArray gives minimal signed big-endian bytes, so a
                // coordinate with its top bit set gets an extra leading 0x00 (33 bytes), and a
                // small coordinate comes back shorter than 32.
                List<byte> x = new List<byte>(PublicKey.Q.X.ToBigInteger().ToByteArray());
                // Dropping leading bytes removes that sign byte; a P-256 coordinate is below
                // 2^256, so only zero bytes are dropped.
                while (x.Count > 32)
                {
                    x.RemoveAt(0);
                }
                // Left-padding with zeros keeps the numeric value, e.g. a 31-byte X becomes 0x00
                // followed by the 31 bytes.
                while (x.Count < 32)
                {
                    x.Insert(0, 0);
                }

                List<byte> y = new List<byte>(PublicKey.Q.Y.ToBigInteger().ToByteArray());
                while (y.Count > 32)
                {
                    y.RemoveAt(0);
                }
                while (y.Count < 32)
                {
                    y.Insert(0, 0);
                }

                List<byte> publicKey = new List<byte>(x);
                publicKey.AddRange(y);
                return publicKey.ToArray();
            }
        }

        public Ecc()
        {
            hashAlgorithm = new SHA256Managed();
            hashAlgorithm.Initialize();
        }

        /// <summary>
        /// Checks a signature where s_message is already the digest: the decoded hex goes straight
        /// to the verifier without hashing. All arguments are hex strings.
        /// </summary>
        public static bool Verify256WithoutHash(string s_PublicX, string s_PublicY, string s_message, string s_R, string s_S)
        {
            FpCurve curve = ((FpCurve)X962NamedCurves.GetByName("prime256v1").Curve);
            // Domain parameters come from the same named curve as the point, so key and verifier
            // agree on generator G and order N.
            ECDomainParameters domain = new ECDomainParameters(curve, X962NamedCurves.GetByName("prime256v1").G, X962NamedCurves.GetByName("prime256v1").N, X962NamedCurves.GetByName("prime256v1").H, X962NamedCurves.GetByName("prime256v1").GetSeed());

            byte[] message = Hex.Decode(s_message);
            byte[] rawHash = message;

            // 0x04 is the SEC 1 uncompressed-point prefix; X and Y must each be 64 hex digits so
            // that the decoded encoding is 65 bytes.
            string s_point = "04";
            s_point += s_PublicX;
            s_point += s_PublicY;

            ECPoint Q = curve.DecodePoint(Hex.Decode(s_point));

            ECPublicKeyParameters publicKey = new ECPublicKeyParameters(Q, domain);

            // r and s are parsed as positive base-16 numbers, so leading zero digits in the hex
            // may be omitted.
            BigInteger bi_R = new BigInteger(s_R, 16);
            BigInteger bi_S = new BigInteger(s_S, 16);

            ECDsaSigner signer = new ECDsaSigner();

            signer.Init(false, publicKey);

            return signer.VerifySignature(rawHash, bi_R, bi_S);
        }

        /// <summary>
        /// Hashes rawMessage with SHA-256 and verifies the 64-byte signature (r then s) against the
        /// 64-byte key (X then Y); any other length throws ArgumentException.
        /// </summary>
        public bool Verify(byte[] publicKey, byte[] rawMessage, byte[] signature)
        {
            if (publicKey.Length != 64)
            {
                throw new ArgumentException("Public key must have 48 bytes.");
            }
            if (signature.Length != 64)
            {
                throw new ArgumentException("Signature must have 48 bytes.");
            }

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // The lock serialises use of the shared hashAlgorithm field across threads using the
            // same Ecc.
            lock (this)
            {
                byte[] rawHash = hashAlgorithm.ComputeHash(rawMessage);

                ECDsaSigner signer = new ECDsaSigner();
                signer.Init(false, CreatePublicKeyParameter(publicKey));
                BigInteger[] output = CreateBigIntegers(signature);

                System.Diagnostics.Trace.WriteLine($"Verification duration: {stopWatch.Elapsed}.");
                bool isValidSignature = signer.VerifySignature(rawHash, output[0], output[1]);

                return isValidSignature;
            }
        }

        /// <summary>
        /// Takes key and signature as 128 hex digits each and returns false instead of throwing
        /// when a length differs; the hex message is hashed by the five-string overload.
        /// </summary>
        public bool Verify(string s_PublicKey, string s_Message, string s_Signature)
        {
            lock (this)
            {
                if (s_PublicKey.Length != 128)
                {
                    return false;
                }
                if (s_Signature.Length != 128)
                {
                    return false;
                }

                // Splits at the 64-digit boundary: the first half is X or r, the second half is Y
                // or s.
                string s_PublicX = s_PublicKey.Substring(0, 64);
                string s_PublicY = s_PublicKey.Substring(64, 64);
                string s_R = s_Signature.Substring(0, 64);
                string s_S = s_Signature.Substring(64, 64);

                // The called overload enters lock(this) again, which is allowed because Monitor
                // locks are re-entrant for the same thread.
                return Verify(s_PublicX, s_PublicY, s_Message, s_R, s_S);
            }
        }

        /// <summary>
        /// Works like Verify256WithoutHash, except that the decoded message is SHA-256 hashed first
        /// with a local hash instance rather than the shared field.
        /// </summary>
        public bool Verify(string s_PublicX, string s_PublicY, string s_message, string s_R, string s_S)
        {
            lock (this)
            {
                FpCurve curve = ((FpCurve)X962NamedCurves.GetByName("prime256v1").Curve);
                ECDomainParameters domain = new ECDomainParameters(curve, X962NamedCurves.GetByName("prime256v1").G, X962NamedCurves.GetByName("prime256v1").N, X962NamedCurves.GetByName("prime256v1").H, X962NamedCurves.GetByName("prime256v1").GetSeed());

                HashAlgorithm sha256 = new SHA256Managed();
                sha256.Initialize();
                byte[] message = Hex.Decode(s_message);
                byte[] rawHash = sha256.ComputeHash(message);

                string s_point = "04";
                s_point += s_PublicX;
                s_point += s_PublicY;

                ECPoint Q = curve.DecodePoint(Hex.Decode(s_point));

                ECPublicKeyParameters publicKey = new ECPublicKeyParameters(Q, domain);

                BigInteger bi_R = new BigInteger(s_R, 16);
                BigInteger bi_S = new BigInteger(s_S, 16);

                ECDsaSigner signer = new ECDsaSigner();

                signer.Init(false, publicKey);

                return signer.VerifySignature(rawHash, bi_R, bi_S);
            }

        }

        /// <summary>
        /// Turns X||Y into a curve point by prefixing 0x04; publicKey must hold at least 64 bytes,
        /// which the byte-array Verify checks.
        /// </summary>
        private ECPublicKeyParameters CreatePublicKeyParameter(byte[] publicKey)
        {
            byte[] rawKey = new byte[65];   //prefix 0x04 for uncompressed formatted keys
            rawKey[0] = 0x04;
            Array.Copy(publicKey, 0, rawKey, 1, 64);    // copy x and y with the prefix. Each is 32 bytes long.

            FpCurve curve = ((FpCurve)X962NamedCurves.GetByName("prime256v1").Curve);
            var point = curve.DecodePoint(rawKey);
            ECDomainParameters domain = new ECDomainParameters(curve, X962NamedCurves.GetByName("prime256v1").G, X962NamedCurves.GetByName("prime256v1").N, X962NamedCurves.GetByName("prime256v1").H, X962NamedCurves.GetByName("prime256v1").GetSeed());

            return new ECPublicKeyParameters(point, domain);
        }

        /// <summary>
        /// Splits the 64-byte signature into r (bytes 0 to 31) and s (bytes 32 to 63).
        /// </summary>
        private BigInteger[] CreateBigIntegers(byte[] signature)
        {
            BigInteger[] integers = new BigInteger[2];
            // The extra leading zero keeps each value positive: BigInteger(byte[]) reads signed
            // big-endian, so an r starting 0x80 would otherwise come out negative.
            byte[] i1 = new byte[33];
            byte[] i2 = new byte[33];
            Array.Copy(signature, 0, i1, 1, 32);
            Array.Copy(signature, 32, i2, 1, 32);
            return new BigInteger[] { new BigInteger(i1), new BigInteger(i2)};
        }
    }

    public class SignatureVerification
    {
        /// <summary>
        /// The device id string is UTF-8 encoded; the byte overload then fits it to 14 bytes.
        /// </summary>
        public static bool Verify(byte[] publicKey, string deviceId, MeterValue value)
        {
            return Verify(publicKey, System.Text.Encoding.UTF8.GetBytes(deviceId), value);
        }

        public static bool Verify(byte[] publicKey, byte[] deviceId, MeterValue value)
        {
            // A reading that was not read successfully counts as unverified, and its values are
            // never inspected.
            if (value.ResultCode != ResultCode.Ok)
            {
                return false;
            }

            // More than six values selects the three-register tuple layout; otherwise a single
            // register is assumed, with its signature at index 6.
            if (value.ValueList.Count > 6)
            {
                return CheckSignatureTupel(publicKey, deviceId, value);
            }
            else
            {
                return CheckSignature(publicKey, deviceId, value);
            }            
        }

        /// <summary>
        /// Reads the register value, scaler/unit, start and time from indices 2 to 5 and the
        /// signature from index 6.
        /// </summary>
        private static bool CheckSignature(byte[] publicKey, byte[] deviceId, MeterValue value)
        {
            ulong registerValue = value.GetByIndex<ulong>(2);
            var registerUnit = value.GetByIndex<Sml.ComplexTypes.CosemScalerUnit>(3);
            ulong start = value.GetByIndex<ulong>(4);
            ulong time = value.GetByIndex<ulong>(5);
            byte[] signature = value.GetByIndex<byte[]>(6);

            List<byte> plainBytes = new List<byte>();
            // Array.Resize assigns a new array, so the caller's id is untouched. Longer ids are
            // cut to 14 bytes and shorter ones zero-padded, e.g. a 10-byte id gains four 0x00
            // bytes.
            Array.Resize<byte>(ref deviceId, 14);
            plainBytes.AddRange(deviceId);
            // Only the first four bytes of each 8-byte BitConverter result are kept, which are the
            // low-order bytes on little-endian platforms; time is placed before start.
            plainBytes.AddRange(BitConverter.GetBytes(time).Take(4).ToArray());
            plainBytes.AddRange(BitConverter.GetBytes(start).Take(4).ToArray());
            // The block so far is 14 + 4 + 4 bytes; the register id, one unit byte, one scaler
            // byte and the 8-byte value follow, giving 32 bytes plus the id length.
            plainBytes.AddRange(value.RegisterId.ToArray());
            plainBytes.Add((byte)registerUnit.Unit);
            plainBytes.Add((byte)registerUnit.Scaler);
            plainBytes.AddRange(BitConverter.GetBytes(registerValue).Take(8).ToArray());
            // Zero padding brings the block up to 96 bytes; a longer block is left as is and
            // hashed whole.
            while (plainBytes.Count < 96)
            {
                plainBytes.Add(0);
            }

            Ecc ecc = new Ecc();
            return ecc.Verify(publicKey, plainBytes.ToArray(), signature);
        }

        /// <summary>
        /// Tuple layout: timestamp at index 2, interval time at 3, signature at 4, then three
        /// registers as (OBIS id, value, scaler/unit) triples.
        /// </summary>
        private static bool CheckSignatureTupel(byte[] publicKey, byte[] deviceId, MeterValue value)
        {
            ulong timestamp = value.GetByIndex<ulong>(2);
            ulong intervalTime = value.GetByIndex<ulong>(3);
            byte[] signature = value.GetByIndex<byte[]>(4);

            List<byte> plainBytes = new List<byte>();
            Array.Resize<byte>(ref deviceId, 14);
            plainBytes.AddRange(deviceId);
            // Here the interval time precedes the timestamp in the signed block.
            plainBytes.AddRange(BitConverter.GetBytes(intervalTime).Take(4).ToArray());
            plainBytes.AddRange(BitConverter.GetBytes(timestamp).Take(4).ToArray());
            for (int idx = 0; idx < 3; idx++)
            {
                // Triples start at index 5: idx 0 reads 5, 6, 7; idx 1 reads 8, 9, 10; idx 2 reads
                // 11, 12, 13.
                int valueIdx = idx * 3 + 5;
                byte[] obisId = value.GetByIndex<byte[]>(valueIdx++);
                ulong registerValue = value.GetByIndex<ulong>(valueIdx++);
                var registerUnit = value.GetByIndex<Sml.ComplexTypes.CosemScalerUnit>(valueIdx++);
                // Each triple adds the id bytes plus 10 more bytes (unit, scaler and the 8-byte
                // value).
                plainBytes.AddRange(obisId);
                plainBytes.Add((byte)registerUnit.Unit);
                plainBytes.Add((byte)registerUnit.Scaler);
                plainBytes.AddRange(BitConverter.GetBytes(registerValue).Take(8).ToArray());
            }
            while (plainBytes.Count < 96)
            {
                plainBytes.Add(0);
            }

            // Each check uses its own Ecc, so concurrent checks do not contend for one lock.
            Ecc ecc = new Ecc();
            return ecc.Verify(publicKey, plainBytes.ToArray(), signature);
        }
    }
}
