/*
 * WPF user control code-behind whose constructor only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUX.UI
{
    /// <summary>
    /// Interaction logic for RInstallationView.xaml
    /// </summary>
    public partial class RInstallationView : UserControl
    {

        public RInstallationView()
        {
            this.InitializeComponent();
        }
    }
}
