/*
 * Backs the uninstall feedback screen. It is Enabled only when there is no error, Excel is not
 * running, the install state is Waiting, DetectState is Same and the launch action is Uninstall. A
 * root change to any of those five properties re-announces Enabled. The uninstall command stays
 * disabled until the feedback is Valid, and feedback changes re-evaluate it.
 */
using System.Windows.Input;
using System.ComponentModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUX.Models
{
	using static InstallationState;
	using static DetectionState;
	using static XLSTATBA;
	class FeedbackViewModel : PhaseViewModelBase
	{
		#region ctor

		public FeedbackViewModel(RootModel rootModel)
		{
			mFeedback = new UninstallFeedback();
			mRootModel = rootModel;
			mRootModel.PropertyChanged += OnMainPropertyChanged;
			mFeedback.PropertyChanged += OnMessagePropertyChanged;
		}// consturctor

		#region properties

		public ICommand UninstallCommand
		{
			get
			{
				if (mUninstallCommand == null)
				{
					mUninstallCommand = new RelayCommand
					(
						p => ValidateFeedback(),
						p => mFeedback.Valid
					);
				}
				return mUninstallCommand;
			}
		}
		public UninstallFeedback Feedback { get { return mFeedback; } }

		public override bool Enabled
		{
			get
			{
				return	
						mRootModel.LastError == Error.None
					&&	!mRootModel.ExcelProcessIsRunning
					&&	mRootModel.InstallState == Waiting
					&&	mRootModel.DetectState == Same
					&&	mRootModel.LaunchAction == LaunchAction.Uninstall;
			}
		}

		public override bool Embedded { get { return true; } }

		#endregion// properties

		#endregion// ctor

		#region private methods

		/// <summary>
		/// The feedback is handed to MessageSender.SendLater first, and then the uninstallation is
		/// planned; nothing here waits for the send.
		/// </summary>
		private void ValidateFeedback()
		{
			MessageSender.SendLater(mFeedback);
			Plan(Operation.Uninstallation);
		}
		#endregion

		#region event reactions
		/// <summary>
		/// Any feedback property change may flip Valid, so the command's CanExecute is queried
		/// again.
		/// </summary>
		private void OnMessagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ReevaluateCommand(UninstallCommand);
		}
		private void OnMainPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName == "DetectState" || e.PropertyName == "InstallState" || e.PropertyName == "LastError" || e.PropertyName == "LaunchAction" || e.PropertyName == "ExcelProcessIsRunning")
			{
				OnPropertyChanged("Enabled");
			}
		}
		#endregion

		#region private members

		private RootModel mRootModel;
		private ICommand mUninstallCommand;
		private UninstallFeedback mFeedback;

		#endregion
	}
}
