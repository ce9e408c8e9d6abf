/*
 * Code-behind for the installation view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace InstallerUX.UI
{
	public partial class InstallationView : UserControl
	{
        public InstallationView()
		{
			InitializeComponent();
		}
	}
}
