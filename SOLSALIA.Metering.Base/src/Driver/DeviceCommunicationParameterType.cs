/*
 * Kinds of connection data a device may need: addresses, credentials, keys, certificates.
 */
namespace SOLSALIA.Metering.Base.Driver
{
  public enum DeviceCommunicationParameterType
  {
    Password,
    ReadPassword,
    WritePassword,
    Key,
    DeviceCertificate,
    ServerCertificate,
    ServerKey,
    PhysicalAddress,
    LogicalAddress,
    Username
  }
}
