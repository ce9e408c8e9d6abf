/*
 * Installer progress stages; Initializing is zero and later members count up.
 */
namespace InstallerUX
{
    public enum InstallationState
    {
        Initializing = 0,
        Detecting,
        Waiting,
        Planning,
        Applying,
        Applied,
        Failed,
    }
}
