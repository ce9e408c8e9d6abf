/*
 * Builds the main view model at startup and opens the main window with it. If construction throws,
 * the message is shown and the process exits with code 1 before any window opens.
 */
using System;
using System.Windows;
using XLstatLicenseManager.Localization;
using XLstatLicenseManager.ViewModels;

namespace XLstatLicenseManager
{
    public partial class App : Application
    {

        void OnStartup(object sender, StartupEventArgs e)
        {
            MainWindowViewModel model;
            try
            {
                model = new MainWindowViewModel();
            }
            catch (Exception ex)
            {
                // No installation or no licensing tool: nothing can be managed
                MessageBox.Show(ex.Message, Strings.TitleMain, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                // Without this return, a window would still be created for the model that failed
                // to build.
                return;
            }

            new MainWindow(model).Show();
        }

    }
}
