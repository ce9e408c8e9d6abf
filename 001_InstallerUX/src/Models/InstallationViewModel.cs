/*
 * Binds the installation screen to an InstallationModel built in the constructor, and forwards
 * folder, ribbon, agreement, scope and bitness settings to it. Change notifications from the model
 * are relayed under this class's names. Root-model changes to error, detection state, install
 * state or the Excel process re-evaluate the install command and re-announce Enabled and the
 * button text. The screen applies only to a fresh, waiting install with no error and Excel closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace InstallerUX.Models
{
	using Localization;
	using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
	using static XLSTATBA;

	public class InstallationViewModel : PhaseViewModelBase
	{
		private InstallationModel mInstallModel;
		private AdvInstallationViewModel mAdv;

		#region public members

		public InstallationViewModel(RootModel rootModel)
		{
			mInstallModel = new InstallationModel(rootModel);

			// Install needs both Enabled and accepted agreements, and passes this view model as
			// the origin that goes with the step chain.
			InstallCommand = new RelayCommand
			(
				param => mInstallModel.LaunchInstallation(this),
				param => Enabled && AgreementsAccepted
			);
			ShowLicenseCommand = new RelayCommand
			(
				param => mInstallModel.ShowLicense(this)
			);
			// The advanced view model is created on first use and reused, so its state survives
			// reopening.
			AdvancedCommand = new RelayCommand(
				param => { if (mAdv == null) { mAdv = new AdvInstallationViewModel(mInstallModel); } mAdv.Open(RootModel, this); }
			);

			// propagate changes to the underlying model
			PropagateChanges(mInstallModel, "InstallFolder", null);
			PropagateChanges(mInstallModel, "InstallRibbon", null);
			PropagateChanges(mInstallModel, "AgreementsAccepted", null);
			PropagateChanges(mInstallModel, "InstallPerUser", null);
			// The model's InstallForX86 is relayed as InstallExcel32, the name this class exposes;
			// the other four names are the same on both classes.
			PropagateChanges(mInstallModel, "InstallForX86", "InstallExcel32");

			// react to changes that affect the command's internals
			var reactOn = "ExcelProcessIsRunning,DetectState,InstallState,LastError".Split(',');
			rootModel.PropertyChanged += (_, e) =>
			{
				if (reactOn.Contains(e.PropertyName))
				{
					ReevaluateCommand(InstallCommand);
					OnPropertyChanged("Enabled");
					OnPropertyChanged("InstallButtonText");
				}
			};
		}// InstallationViewModel

		public RootModel RootModel { get { return mInstallModel.RootModel; } }

		public override bool Embedded { get { return true; } }
		public override bool Enabled
		{
			get
			{
				return	(RootModel.LastError == Error.None)
					&&	!RootModel.ExcelProcessIsRunning
					&&	(RootModel.DetectState == DetectionState.Absent)
					&&	RootModel.InstallState == InstallationState.Waiting;
			}// Enabled
		}// Enabled

		#endregion
		#region binding

		public ICommand AdvancedCommand	{ get; private set; }
		public ICommand InstallCommand	{ get; private set; }
		public ICommand ShowLicenseCommand { get; private set; }

		public bool IsConflictedInstallation { get { return mInstallModel.IsConflictedInstallation; } }

		public string InstallButtonText
		{
			// Shows Continue when warnings or an R step will come first, and Install otherwise.
			get { if (mInstallModel.HasMoreSteps()) { return UIStrings.buttonContinue; } else { return UIStrings.buttonInstall; } }
		}// InstallButtonText

		public bool	InstallPerUser
		{
			get { return mInstallModel.InstallPerUser; }
		}// InstallPerUser

		// forward to the underlying model
		public string InstallFolder
		{
			get { return mInstallModel.InstallFolder; }
			set { mInstallModel.InstallFolder = value; }
		}// InstallFolder

		public bool InstallRibbon
		{
			get { return mInstallModel.InstallRibbon; }
			set { mInstallModel.InstallRibbon = value; }
		}// InstallRibbon

		public bool	AgreementsAccepted
		{
			get { return mInstallModel.AgreementsAccepted; }
			set { mInstallModel.AgreementsAccepted = value; }
		}// AgreementsAccepted

		/// <summary>
		/// A new collection is built from the current detection result on every read.
		/// </summary>
		public ObservableCollection<ExcelVersion> ExcelList { get { return new ObservableCollection<ExcelVersion>(Excel.GetAll()); } }
		public string		Excel32ListString	{ get { return mInstallModel.GetExcelStringList(ExcelDetection.Bitness.X86); } }
		public string		Excel64ListString	{ get { return mInstallModel.GetExcelStringList(ExcelDetection.Bitness.X64); } }


		public bool			InstallExcel32		{ get { return mInstallModel.InstallForX86; } set { mInstallModel.InstallForX86 = value; } }
		#endregion
	}
}
