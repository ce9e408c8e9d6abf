/*
 * Stateless placeholder view model that only reports being embedded.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX.Models
{
	internal class PleaseWaitViewModel : IViewModel
	{
		public bool Embedded { get { return true; } }
	}
}
