using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace InstallerUX.Models
{
   /// <summary>
   /// View model for the maintenance, i.e. the screen that makes it possible to repair or uninstall.
   /// </summary>
   class MaintenanceViewModel : PhaseViewModelBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="rootModel">Reference to the main view model.</param>
      public MaintenanceViewModel(RootModel rootModel)
      {
         mRootModel = rootModel;
         mRootModel.PropertyChanged += OnMainPropertyChanged;
      }

      /// <summary>
      /// Handles property change events from the main view-model.
      /// </summary>
      /// <param name="sender">The model raising the event.</param>
      /// <param name="e">The event details.</param>
      public void OnMainPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Enabled depends on all five of these root properties, so a binding to Enabled only
         // refreshes if every one of them is forwarded here. A property added to the Enabled test
         // must also be added to this list.
         if (e.PropertyName == "DetectState"    || e.PropertyName == "InstallState"   || e.PropertyName == "LastError"            ||
             e.PropertyName == "LaunchAction"   || e.PropertyName == "ExcelProcessIsRunning")
            OnPropertyChanged("Enabled");
      }


      /// <summary>
      /// The action of the button to uninstall.
      /// </summary>
      public ICommand UninstallCommand
      {
         get
         {
            // The command is created lazily and then reused, so its can-execute test always reads
            // the current value of Enabled.
            if (mUninstallCommand == null)
               mUninstallCommand = new RelayCommand(_ => mRootModel.LaunchAction = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall,
                                                    _ => Enabled);
            return mUninstallCommand;
         }
      }

      /// <summary>
      /// The action of the button to repair.
      /// </summary>
      public ICommand RepairCommand
      {
         get
         {
            // Repair is only offered when the detected bundle is the same version. A newer or
            // older detection leaves it disabled even while the rest of the screen is enabled.
            if (mRepairCommand == null)
               mRepairCommand = new RelayCommand(param => XLSTATBA.Plan(Operation.Repair), _ => Enabled && mRootModel.DetectState == DetectionState.Same);
            return mRepairCommand;
         }
      }

      /// <summary>
      /// Tells whether or not this view is encapsulated within an HTML page.
      /// </summary>
      public override bool Embedded
      {
         get { return true;  }
      }

      /// <summary>
      /// Tells whether or not the user may interact with this view.
      /// </summary>
      public override bool Enabled
      {
         get
         {
            // As soon as LaunchAction becomes Uninstall, the screen turns itself off, so the user
            // cannot trigger a second uninstall or a repair. A running spreadsheet process also
            // disables the screen.
            return mRootModel.LastError == Error.None                   &&
                   !mRootModel.ExcelProcessIsRunning                    &&
                   mRootModel.InstallState == InstallationState.Waiting &&
                   mRootModel.DetectState == DetectionState.Same        &&
                   mRootModel.LaunchAction != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall;
         }
      }

      /// <summary>
      /// Gathers and provides a list of Excel versions and shortcuts.
      /// </summary>
      public ObservableCollection<ExcelVersion> ExcelList
      {
         get
         {
            // When no installation is detected, an empty list is returned instead of querying
            // Excel versions with an unset platform.
            if (mRootModel.InstalledState.InstallationDetected)
               return new ObservableCollection<ExcelVersion>(XLSTATBA.Excel.Get((ExcelDetection.Bitness) mRootModel.InstalledState.Platform));
            return new ObservableCollection<ExcelVersion>();
         }
      }


      /// <summary>Reference to the main view model.</summary>
      RootModel mRootModel;
      /// <summary>The command used to trigger repairs.</summary>
      ICommand mRepairCommand;
      /// <summary>The command that launches an uninstallation.</summary>
      ICommand mUninstallCommand;
   }
}
