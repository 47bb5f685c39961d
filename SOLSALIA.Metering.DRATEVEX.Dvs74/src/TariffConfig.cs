/*
 * Four tariff states numbered 0 to 3; NotActive is the default.
 */
namespace SOLSALIA.Metering.DRATEVEX.Dvs74
{
    public enum TariffConfig
    {
        NotActive,
        Import,
        Export,
        ImportAndExport
    }
}
