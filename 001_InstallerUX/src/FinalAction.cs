namespace InstallerUX
{
    /// <summary>
    /// Possible end actions of the installer UX.
    /// <para><see cref="None"/></para>
    /// <para><see cref="LaunchXLSTAT"/></para>
    /// </summary>
    public enum FinalAction
    {
        /// <summary>
        /// No action to run at end of installation.
        /// </summary>
        None,
        /// <summary>
        /// Run XLSTAT after install finishes.
        /// </summary>
        LaunchXLSTAT,
        /// <summary>
        /// Run uninstall with the wpf uninstaller finishes.
        /// </summary>
        LaunchUninstallPage
    };
}
