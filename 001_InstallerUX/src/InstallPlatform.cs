#pragma warning disable 1591

namespace InstallerUX
{
    /// <summary>
    /// Target bitness. NotSet is the zero default; Unknown means detection ran without a result.
    /// </summary>
    public enum InstallPlatform
    {
        NotSet = 0,
        X86,
        X64,
        Unknown
    }
}
