/*
 * View model contract exposing only a read-only Embedded flag.
 */
using InstallerUX.Models;

namespace InstallerUX.Models {
    public interface IViewModel
    {
        bool Embedded { get; }
    }

}
