namespace InstallerUX
{
    /// <summary>
    /// Detection result for a product or package. Only Absent is zero, so an unset field reads as
    /// not installed.
    /// </summary>
    public enum DetectionState
    {
        /// <summary>
        /// The product or package is not installed.
        /// </summary>
        Absent = 0,

        /// <summary>
        /// A previous version of the product or package is installed.
        /// </summary>
        Older = 1,

        /// <summary>
        /// The product or package is already installed.
        /// </summary>
        Same = 2,

        /// <summary>
        /// A newer version of the product or package is installed.
        /// </summary>
        Newer = 3,

        /// <summary>
        ///  A conflicting product or package is installed.
        /// </summary>
        Conflict = 4,
    }
}
