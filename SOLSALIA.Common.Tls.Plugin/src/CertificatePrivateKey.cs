namespace SOLSALIA.Common.Tls.Plugin
{
    /// <summary>
    /// The private key of a TLS client certificate (the maker's TLS plug-in is not shipped; this part holds
    /// what the base-meter TLS connect reads of it).
    /// </summary>
    public class CertificatePrivateKey
    {
        /// <summary>
        /// The array is stored by reference, so later changes by the caller show through Pkcs8Data.
        /// Null is accepted.
        /// </summary>
        public CertificatePrivateKey(byte[] pkcs8Data)
        {
            Pkcs8Data = pkcs8Data;
        }

        /// <summary>The key as PKCS#8 DER.</summary>
        public byte[] Pkcs8Data { get; }
    }
}
