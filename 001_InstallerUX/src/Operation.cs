/*
 * Requested installer action stored in a single byte; None is zero.
 */
namespace InstallerUX
{
    public enum Operation : byte
    {
        None = 0,
        Installation,
        Upgrade,
        Repair,
        Uninstallation
    }
}
