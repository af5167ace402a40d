/*
 * Reasons a dongle check can report, such as missing drivers, configuration, host, dongle,
 * programming or licences, with None meaning no problem.
 */
namespace Pritelio.Application.Security
{
    public enum HaspProblem
    {
        None,
        NoDrivers,
        NoConfig,
        BadConfig,
        UnknownHost,
        MachineOff,
        ManagerNotRunning,
        NoDongle,
        NotProgrammed,
        OutOfLicenses,
        Embargo,
        ProductOptions,
        Unknown,
        NetHaspPreventedByLocalHasp
    }
}
