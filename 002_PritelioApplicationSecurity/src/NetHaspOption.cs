/*
 * Selects when a network dongle should be used: always, or only as a fallback.
 */
namespace Pritelio.Application.Security
{
    public enum NetHaspOption
    {
        IfNoOtherDongleFoundAndNetHaspIniFileExists,
        AlwaysUseNetHasp,
    }
}
