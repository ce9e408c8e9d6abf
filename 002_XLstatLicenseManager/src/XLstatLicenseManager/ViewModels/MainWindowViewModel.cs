/*
 * Builds the view models at startup. It finds the installation, creates one XLC shared by both
 * child view models and passes both to HandleMessages.
 */
using XLstatLicenseManager.Models;

namespace XLstatLicenseManager.ViewModels
{

    public class MainWindowViewModel : Utils.UserInteractionHandler
    {

        public MainWindowViewModel()
        {
            var install = InstallationModel.Fetch();
            var xlc = new XLC(install);
            Set("LicenseStatus", new LicenseStatusViewModel(xlc));
            // LicenseStatus is read right after its Set call, so it must be assigned first or
            // LicenseControl would receive no status.
            Set("LicenseControl", new LicenseControlViewModel(xlc, LicenseStatus));

            HandleMessages(LicenseStatus);
            HandleMessages(LicenseControl);
        }


        public LicenseStatusViewModel LicenseStatus { get; private set; }
        public LicenseControlViewModel LicenseControl { get; private set; }

    }

}
