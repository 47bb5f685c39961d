/*
 * Holds the settings for a meter connection: a client certificate with its private key, and which
 * of three connection types to use.
 */
using System.Security.Cryptography.X509Certificates;
using SOLSALIA.Common.Tls.Plugin;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
  public class ConnectParams
  {
    public CertificatePrivateKey PrivateKey { get; set; }
    public X509Certificate ClientCert { get; set; }
    public ConnectionTypes ConnectionType { get; set; }
    public enum ConnectionTypes
    {
      ConnectionTypeSml,
      ConnectionTypeSsl,
      ConnectionTypeSym
    }
  }
}
