/*
 * Code-behind for a WPF user control; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerUX.UI
{
    /// <summary>
    /// Interaction logic for AdvInstallationView.xaml
    /// </summary>
    public partial class AdvInstallationView : UserControl
    {

        public AdvInstallationView()
        {
            InitializeComponent();
        }


    }
}
