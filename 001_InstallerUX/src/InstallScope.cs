/*
 * Machine-wide or per-user install scope; NotSet is the zero default.
 */
#pragma warning disable 1591

namespace InstallerUX
{
    public enum InstallScope
    {
        NotSet = 0,
        PerMachine,
        PerUser,
        Unknown
    }
}
