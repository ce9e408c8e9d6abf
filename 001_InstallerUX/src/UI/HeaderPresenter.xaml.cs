/*
 * Code-behind for the header WPF user control; construction just loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using InstallerUX.Models;

namespace InstallerUX.UI
{
    /// <summary>
    /// Interaction logic for HeaderPresenter.xaml
    /// </summary>
    public partial class HeaderPresenter : UserControl
    {

        public HeaderPresenter()
        {
            this.InitializeComponent();
        }


    }
}
