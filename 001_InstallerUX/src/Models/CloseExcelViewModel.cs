/*
 * Shows a screen asking the user to close Excel before setup goes on, with commands that close
 * Excel or look again through the root model's Excel process tracker. It re-raises Enabled
 * whenever a root property that Enabled reads changes.
 */
using System.Linq;
using System.Windows.Input;

namespace InstallerUX.Models
{
   public class CloseExcelViewModel : PhaseViewModelBase
   {
      public CloseExcelViewModel(RootModel rootModel)
      {
         RootModel = rootModel;

         // These are the root properties Enabled reads, so any change to them counts as an Enabled
         // change.
         var reactOn = new[] { "ExcelProcessIsRunning", "DetectState", "InstallState", "LastError" };
         rootModel.PropertyChanged += (_, e) => {
            if (reactOn.Contains(e.PropertyName))
               OnPropertyChanged("Enabled");
         };

         TryAgainCommand = new RelayCommand(_ =>
         {
            RootModel.ExcelProcess.Refresh();
         });

         CloseExcelCommand = new RelayCommand(_ =>
         {
            RootModel.ExcelProcess.Close();
         });
      }

      public RootModel RootModel { get; private set; }

      public ICommand CloseExcelCommand { get; private set; }

      public ICommand TryAgainCommand { get; private set; }

      public override bool Enabled
      {
         // Usable only while Excel runs, no error is set, nothing is applied yet, and detection
         // says Absent, Newer or Same.
         get { return RootModel.ExcelProcessIsRunning && RootModel.LastError == Error.None &&
                      RootModel.InstallState == InstallationState.Waiting &&
                        (RootModel.DetectState == DetectionState.Absent ||
                           RootModel.DetectState == DetectionState.Newer ||
                           RootModel.DetectState == DetectionState.Same);
         }
      }

      public override bool Embedded
      {
         get { return true; }
      }
   }
}
