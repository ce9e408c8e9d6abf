/*
 * Code-behind of the offline dialog. Its DataContext must be an OfflineOperationViewModel, which
 * one click handler reads and the other fills.
 */
using System.Windows;
using Microsoft.Win32;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.ViewModels;

namespace XLstatLicenseManager
{
    /// <summary>
    /// Dialog of the offline exchange; copying and browsing need the desktop, so they are done here.
    /// </summary>
    public partial class OfflineOperationWindow : Window
    {

        public OfflineOperationWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The cast throws if the DataContext is of another type.
        /// </summary>
        OfflineOperationViewModel Model { get { return (OfflineOperationViewModel)DataContext; } }

        void CopyRequest_Click(object sender, RoutedEventArgs e)
        {
            // A null request is copied as an empty string, because Clipboard.SetText rejects null.
            Clipboard.SetText(Model.Request ?? "");
        }

        void BrowseResponse_Click(object sender, RoutedEventArgs e)
        {
            var browse = new OpenFileDialog { Title = Strings.UiStep3Import, CheckFileExists = true };
            // ShowDialog returns a nullable bool, and only true, a chosen file, sets the path, so
            // cancelling leaves the path as it was.
            if (browse.ShowDialog(this) == true)
            {
                Model.ResponsePath = browse.FileName;
            }
        }

    }
}
