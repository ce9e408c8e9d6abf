/*
 * Hosts the installer's main window. It binds the window to the root model and tells the model
 * when the window closes. It stores its native handle on XLSTATBA, and lets the user drag the
 * window by its background.
 */
using System.Windows;
using System.Windows.Input;
using WinForms = System.Windows.Forms;

using InstallerUX.Models;
using System.Windows.Interop;

namespace InstallerUX.UI
{
    public partial class MainWindow : Window
    {
        public MainWindow(RootModel model)
        {
            DataContext = model;
            Closed += (sender, e) => { model.HandleViewClosed(); };

            InitializeComponent();

            // Store the window handle for later use
            XLSTATBA.Window = new WindowInteropHelper(this).EnsureHandle();
        }

        private void Background_MouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            DragMove();
        }
    }
}
