using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Input;
using System.Windows.Interop;

namespace InstallerUX.Models
{
   /// <summary>
   /// A view-model that presents the user with several options for regular installs.
   /// </summary>
   public class AdvInstallationViewModel : ContextualViewModelBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="installModel">The parent model.</param>
      public AdvInstallationViewModel(InstallationModel installModel)
      {
         mInstallModel = installModel;
         // Changes on the install model are re-raised under the same names here. The last pair
         // maps InstallForX86 to InstallExcel32.
         PropagateChanges(installModel, "InstallPerUser");
         PropagateChanges(installModel, "InstallFolder");
         PropagateChanges(installModel, "InstallRibbon");
         PropagateChanges(installModel, "AgreementsAccepted");
         PropagateChanges(installModel, "InstallForX86", "InstallExcel32");

         InstallCommand = new RelayCommand(
            _ => { mInstallModel.LaunchInstallation(this); },
            _ => AgreementsAccepted
         );
         BrowseCommand = new RelayCommand(
            _ => { mInstallModel.BrowseForInstallFolder(); }
         );
         ShowLicenseCommand = new RelayCommand(
            _ => { mInstallModel.ShowLicense(this); }
         );
      }

      /// <summary>
      /// The action to execute when the user clicks on "Browse..."
      /// </summary>
      public ICommand BrowseCommand { get; private set; }

      /// <summary>
      /// The action to execute when the user asks to see the license.
      /// </summary>
      public ICommand ShowLicenseCommand { get; private set; }

      /// <summary>
      /// The action to execute when the user clicks on "Install" or "Upgrade", where appropriate.
      /// </summary>
      public ICommand InstallCommand { get; private set; }

      /// <summary>
      /// Provides access to the RootModel, primarily this view needs access to the
      /// UpgradeCode value so that it may properly detect corner case situations.
      /// </summary>
      public RootModel RootModel
      {
         get { return mInstallModel.RootModel; }
      }

      /// <summary>
      /// Tells whether or not this view is encapsulated within an HTML page.
      /// </summary>
      public override bool Embedded
      {
         get { return true; }
      }

      /// <summary>
      /// Tells whether or not any regression is supported.
      /// </summary>
      public bool IsConflictedInstallation
      {
         get { return mInstallModel.IsConflictedInstallation; }
      }

      /// <summary>
      /// Gets the appropriate text for the appropriately named button.
      /// </summary>
      public string InstallButtonText
      {
         get
         {
            // The button reads "Continue" while further steps remain, and "Install" only on the
            // last step.
            return mInstallModel.HasMoreSteps() ? Localization.UIStrings.buttonContinue : Localization.UIStrings.buttonInstall;
         }
      }

      /// <summary>
      /// Should the installation only apply to the current user?
      /// </summary>
      public bool InstallPerUser
      {
         get { return mInstallModel.InstallPerUser; }
         set { mInstallModel.InstallPerUser = value; }
      }

      /// <summary>
      /// Can the product be installed only for the current user with this OS and condition ?
      ///
      /// This second test is used to properly detect conditions that could yield to UAC rejections.
      /// </summary>
      public bool CanInstallCurrentUser
      {
         get { return mInstallModel.CanInstallPerUser(); }
      }

      /// <summary>
      /// Can the product be installed for all users with this OS and condition ?
      /// </summary>
      public bool CanInstallAllUsers
      {
         get { return mInstallModel.CanInstallPerMachine(); }
      }

      /// <summary>
      /// Compute a problem message for the (dis)appearance of the machine-wide install scope UI.
      /// </summary>
      public string ScopeProblem
      {
         get
         {
            string problem = null;
            // Checks run in order and only the first matching reason is shown. An old OS takes
            // precedence over elevation, and elevation over a Store-installed Excel.
            if (!Utils.IsW7Plus())
               problem = Localization.UIStrings.errorScopeOldOS;
            else if (PermissionHelper.CanElevate.IsNo())
               problem = Localization.UIStrings.errorScopeUAC;
            else if (XLSTATBA.Excel.HasExcelFromStore())
               problem = Localization.UIStrings.errorScopeUWP;
            if (problem != null)
               return "(" + problem + ")";
            // Null means no reason to display.
            return null;
         }
      }

      /// <summary>
      /// Points to the designated install folder.
      /// </summary>
      public string InstallFolder
      {
         get { return mInstallModel.InstallFolder; }
         set { mInstallModel.InstallFolder = value; }
      }

      /// <summary>
      /// Tells if the user will get the Ribbon customizable UI operational.
      /// </summary>
      public bool InstallRibbon
      {
         get { return mInstallModel.InstallRibbon; }
         set { mInstallModel.InstallRibbon = value; }
      }

      public bool AgreementsAccepted
      {
         get { return mInstallModel.AgreementsAccepted; }
         set { mInstallModel.AgreementsAccepted = value; }
      }

      public bool InstallExcel32
      {
         get { return mInstallModel.InstallForX86; }
         set { mInstallModel.InstallForX86 = value; }
      }

      InstallationModel mInstallModel;
   }
}
