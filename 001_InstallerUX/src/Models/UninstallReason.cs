namespace InstallerUX.Models
{
    /// <summary>
    /// Reasons to uninstall the software.
    /// </summary>
    public enum UninstallReason
    {
        /// <summary>
        /// Unspecified is -1 so that the zero value means the user gave no feedback, which is a
        /// distinct answer.
        /// </summary>
        Unspecified = -1,
        NoFeedback = 0,
        Reinstallation = 1,
        TrialExpired = 2,
        TechnicalProblem = 3,
        MissingFeature = 4,
        Other = 5
    }
}
