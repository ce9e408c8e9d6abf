using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace InstallerUX.Models
{
   /// <summary>
   /// A view-model for the various alerts that the installer can show to the user.  Essentially, it provides
   /// buttons and access to the hyperlinks, which also require a caring view-model to handle them.
   /// </summary>
   public class WarningViewModel : ContextualViewModelBase
   {
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="rootModel">Reference to the parent model.</param>
      public WarningViewModel(RootModel rootModel)
      {
         mRootModel = rootModel;
         // Each acknowledgement change refreshes AcknowledgedAll and re-queries Continue, which
         // otherwise would not re-evaluate on its own.
         Requirements.Warnings.PropertyChanged += OnWarningAcknowledged;
         ContinueCommand = new RelayCommand(
            _ => { CommandNext.Execute(null); },
            _ => Requirements.Warnings.AcknowledgedAll && CommandNext.CanExecute(null)
         );
         OpenLinkCommand = new RelayCommand(
             param => XLSTATBA.Open((string)param),
             param => !string.IsNullOrEmpty((string)param)
         );
      }

      /// <summary>
      /// The action of the button to minimize the UI.
      /// </summary>
      public ICommand MinimizeCommand
      {
         get { return mRootModel.MinimizeCommand; }
      }

      /// <summary>
      /// The action of the button to close the UI.
      /// </summary>
      public ICommand CloseCommand
      {
         get { return mRootModel.CloseCommand; }
      }

      /// <summary>
      /// The action of the button to continue with an XLSTAT installation.
      /// </summary>
      public ICommand ContinueCommand { get; private set; }

      /// <summary>
      /// The action to use when a link needs to be opened.
      /// </summary>
      public ICommand OpenLinkCommand { get; private set; }

      /// <summary>
      /// Tells whether or not the user has acknowledged all warnings.
      /// </summary>
      public bool AcknowledgedAll
      {
         get { return Requirements.Warnings.AcknowledgedAll; }
      }

      /// <summary>
      /// Gathers and provides a list of warnings, or null if there are none.
      /// </summary>
      public IEnumerable<Warning> Warnings
      {
         // May be null when there are no warnings.
         get { return Requirements.Warnings.Items; }
      }

      /// <summary>
      /// Tells whether or not this view is encapsulated within an HTML page.
      /// </summary>
      public override bool Embedded
      {
         get { return false; }
      }

      void OnWarningAcknowledged(object sender, PropertyChangedEventArgs e)
      {
         OnPropertyChanged("AcknowledgedAll");
         XLSTATBA.ReevaluateCommand(ContinueCommand);
      }

      RootModel mRootModel;
   }
}
