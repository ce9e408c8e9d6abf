using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace InstallerUX.Models
{
   /// <summary>
   /// Model used to present the upgrade UI to the user.
   /// </summary>
   class UpgradeViewModel : PhaseViewModelBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="rootModel">Reference to the main view model.</param>
      public UpgradeViewModel(RootModel rootModel)
      {
         mRootModel = rootModel;
         mRootModel.PropertyChanged            += OnMainPropertyChanged;
         // This planning hook narrows package selection for upgrades and other planning where an
         // installation is already detected.
         XLSTATBA.Instance.PlanPackageBegin    += OnPlanPackageBegin;
      }

      /// <summary>
      /// The action of the button to install upgrades.
      /// </summary>
      public ICommand UpgradeCommand
      {
         get
         {
            if (mUpgradeCommand == null)
               mUpgradeCommand = new RelayCommand(param => StartUpgrade(),
                                                  param => Enabled && !IsDowngrade);
            return mUpgradeCommand;
         }
      }

      /// <summary>
      /// Tells whether or not this view is encapsulated within an HTML page.
      /// </summary>
      public override bool Embedded
      {
         get { return true; }
      }

      /// <summary>
      /// Tells if a request for an installation is in fact a request to downgrade...
      /// </summary>
      public bool IsDowngrade
      {
         get { return mRootModel.DetectState == DetectionState.Older; }
      }

      /// <summary>
      /// Gathers and provides a list of Excel versions and shortcuts.
      /// </summary>
      public ObservableCollection<ExcelVersion> ExcelList
      {
         // Unlike the maintenance screen, this does not check InstallationDetected first. An
         // undetected install passes a NotSet platform to the lookup.
         get { return new ObservableCollection<ExcelVersion>(XLSTATBA.Excel.Get((ExcelDetection.Bitness) mRootModel.InstalledState.Platform));
         }
      }

      /// <summary>
      /// Tells whether or not the user may interact with this view.
      /// </summary>
      public override bool Enabled
      {
         get
         {
            return mRootModel.LastError == Error.None                                       &&
                   !mRootModel.ExcelProcessIsRunning                                        &&
                   mRootModel.DetectState == DetectionState.Newer                           &&
                   mRootModel.InstallState == InstallationState.Waiting                     ;
         }
      }


      /// <summary>
      /// Runs an upgrade after finding the install folder to reuse.
      /// </summary>
      void StartUpgrade()
      {
         // For some reason, the Setup module gets confused between install path and install folder,
         // despite the upgrade planning hook managing to get it right, so we do the following trick...
         string installFolder = mRootModel.InstalledState.Folder;
         // When the previous folder is unknown, an error is reported and no upgrade is planned.
         if (string.IsNullOrEmpty(installFolder))
         {
            mRootModel.HandleError(Error.NoPreviousInstallInfo);
            return;
         }
         XLSTATBA.Bundle.InstallFolder = installFolder;
         XLSTATBA.Plan(Operation.Upgrade);
      }

      /// <summary>
      /// Handles property change events from the main view-model.
      /// </summary>
      /// <param name="sender">The model raising the event.</param>
      /// <param name="e">The event details.</param>
      void OnMainPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == "DetectState"       || e.PropertyName == "InstallState" ||
             e.PropertyName == "LastError"         || e.PropertyName == "ExcelProcessIsRunning")
            OnPropertyChanged("Enabled");
      }

      /// <summary>
      /// Handles planning a package.
      /// </summary>
      /// <param name="sender">Caller.</param>
      /// <param name="e">More information about caller.</param>
      void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
      {
         // This only applies when something is already detected, meaning any detect state ordered
         // after Absent.
         if (mRootModel.DetectState > DetectionState.Absent)
         {
            string id = e.PackageId;
            if (id == "NetFx40Web")
            {  // Do not install .NET Framework because our products do not require the 4.0 version.
                XLSTATBA.Log("Unselected .NET Fmwk upgrade.", LogLevel.Verbose);
                e.State = RequestState.None;
            }
            else if (id.StartsWith("Msi.XLSTATx64") && mRootModel.InstalledState.Platform == InstallPlatform.X86)
            {  // Do not install x64 product if there is x86
                e.State = RequestState.None;
                XLSTATBA.Log("Unselected " + id + " for upgrade.", LogLevel.Verbose);
            }
            else if (id.StartsWith("Msi.XLSTATx86") && mRootModel.InstalledState.Platform == InstallPlatform.X64)
            {  // Do not install x86 product if there is x64
                e.State = RequestState.None;
                XLSTATBA.Log("Unselected " + id + " for upgrade.", LogLevel.Verbose);
            }
        }
      }

      /// <summary>Backing store for UpgradeCommand.</summary>
      ICommand mUpgradeCommand;
      /// <summary>Reference to the parent model.</summary>
      RootModel mRootModel;
   }
}
