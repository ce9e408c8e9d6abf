/*
 * Code-behind for the progress view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace InstallerUX.UI
{
	public partial class ProgressView : UserControl
	{
        public ProgressView()
		{
			InitializeComponent();
		}
	}
}
