/*
 * Code-behind for the error view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace InstallerUX.UI
{
	public partial class ErrorView : UserControl
	{
        public ErrorView()
		{
			InitializeComponent();
		}
	}
}
