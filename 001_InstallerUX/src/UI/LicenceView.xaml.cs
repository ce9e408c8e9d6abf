/*
 * Code-behind for the licence view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace InstallerUX.UI
{
	public partial class LicenceView : UserControl
	{
		public LicenceView()
		{
			InitializeComponent();
		}
	}
}
