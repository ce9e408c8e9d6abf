/*
 * Holds the latest LicenseStatusModel for display and reloads it through XLC. The constructor
 * starts the first load at once through the Refresh command, without awaiting it.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using XLstatLicenseManager.Models;

namespace XLstatLicenseManager.ViewModels
{
    public class LicenseStatusViewModel : Utils.UserInteractionHandler
    {

        public LicenseStatusViewModel(XLC xlc)
        {
            Refresh = CreateBoundAsyncCommand(async (_) => await RefreshAsync(xlc));
            Refresh.Execute(null);
        }


        public LicenseStatusModel Status { get; private set; }
        public ICommand Refresh { get; private set; }


        public async Task RefreshAsync(XLC xlc)
        {
            Set("Status", await xlc.GetStatusAsync());
        }

    }

}
