using System.Xml.Serialization;

namespace InstallerUX.UI
{
    /// <summary>
    /// Screen source
    /// </summary>
    public enum ScreenSource
    {
        /// <summary>
        /// Screen is local.
        /// </summary>
        Local,

        /// <summary>
        /// Screen is remote.
        /// </summary>
        Remote
    }
}
