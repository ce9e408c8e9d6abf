/*
 * Holds the user's installation choices and turns them into the engine's plan. Folder, ribbon and
 * R flags live on Bundle, and per-user scope lives on RootModel; changing bitness or scope resets
 * the folder to the default for the new setting. LaunchInstallation checks the agreement and adds
 * a scope warning or a per-user record action. It then either plans directly or builds a chain of
 * warning and R steps that plans when the chain ends. OnPlanPackageBegin adjusts package requests
 * while a fresh install is planned.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace InstallerUX.Models
{
	using Localization;
	using static XLSTATBA;

	public class InstallationModel : PropertyNotifyBase
	{
		public RootModel RootModel { get; private set; }
		private bool mInstallForX86;
		private bool mAgreementsAccepted;
		/// <summary>
		/// Created once and reused by every ShowLicense call.
		/// </summary>
		private LicenseViewModel mLicenseModel;

		public InstallationModel(RootModel rootModel)
		{
			RootModel = rootModel;

			// set default values
			mInstallForX86 = true;
			mAgreementsAccepted = false;

			Instance.PlanPackageBegin += OnPlanPackageBegin;
			mLicenseModel = new LicenseViewModel();

		}// constructor

		#region properties

		public bool InstallForX86
		{
			get { return mInstallForX86; }
			set
			{
				// Set returns true only on a real change, and then the folder is reset to the
				// default for the new bitness, replacing any folder the user picked.
				if (Set(ref mInstallForX86, value, "InstallForX86"))
				{
					InstallFolder = RootModel.GetDefaultInstallFolder(value);
				}
			}
		}// InstallForX86

		public bool AgreementsAccepted
		{
			get { return mAgreementsAccepted; }
			set
			{
				Set(ref mAgreementsAccepted, value, "AgreementsAccepted");
			}
		}// AgreementsAccepted

		public bool InstallPerUser
		{
			get { return RootModel.InstallPerUser; }
			set
			{
				// A change is applied only when it differs and the target scope is allowed; a
				// refused value leaves everything unchanged and raises nothing.
				if(RootModel.InstallPerUser != value && ((value && CanInstallPerUser()) || (!value && CanInstallPerMachine())))
				{
					RootModel.InstallPerUser = value;
					OnPropertyChanged("InstallPerUser");
					InstallFolder = RootModel.GetDefaultInstallFolder(mInstallForX86);
				}
			}
		}// InstallPerUser

		public bool IsConflictedInstallation { get { return Excel.IsMixedBitness; } }

		public string InstallFolder
		{
			get
			{
				var folder = Bundle.InstallFolder;
				// Writes the default back to Bundle on first read, so that read fixes the folder
				// for the current bitness and scope.
				if(String.IsNullOrEmpty(folder))
				{// initialize with default
					folder = RootModel.GetDefaultInstallFolder(mInstallForX86);
					Bundle.InstallFolder = folder;
				}
				return folder;
			}
			set
			{
				if(value != Bundle.InstallFolder)
				{
					Bundle.InstallFolder = value;
					OnPropertyChanged("InstallFolder");
				}
			}
		}// InstallFolder

		public bool InstallRibbon
		{
			get { return Bundle.InstallRibbon; }
			set { Bundle.InstallRibbon = value;	}
		}// InstallRibbon

		#endregion

		#region public methods

		public bool CanInstallPerUser()
		{
			return !Excel.HasExcelFromStore() && Utils.IsW7Plus();
		}// CanInstallPerUser

		public bool CanInstallPerMachine()
		{
			return !PermissionHelper.CanElevate.IsNo();
		}// CanInstallPerMachine

		public bool CanInstallR()
		{
			return RPayloadDownloadable && !Bundle.HasR && !InstallPerUser;
		}// CanInstallR

		public bool HasMoreSteps()
		{ // are there more steps to complete before the installation can launch?
			return Requirements.Warnings.Count > 0
				|| CanInstallR();
		}// HasMoreSteps

		/// <summary>
		/// Joins the DisplayValue of each Excel of the given bitness with ", ": two versions give
		/// "A, B", and no versions give an empty string.
		/// </summary>
		public string GetExcelStringList(ExcelDetection.Bitness bitness)
		{
			string list = "";
			Excel.Get(bitness).ForEach((ExcelVersion version) =>
			{
				if(list != "")
				{
					list += ", ";
				}
				list += version.DisplayValue;
			});
			return list;
		}// GetExcelStringList

		/// <summary>Launches folder picker.</summary>
		public void BrowseForInstallFolder()
		{
			string newFolder = "";

			var folderType = InstallPerUser ? Environment.SpecialFolder.LocalApplicationData : Environment.SpecialFolder.ProgramFiles;

			if (CommonFileDialog.IsPlatformSupported)
			{

				using (var browse = new CommonOpenFileDialog()
				{
					EnsureReadOnly = false,
					IsFolderPicker = true,
					AllowNonFileSystemItems = false,
					Multiselect = false,
					InitialDirectory = Environment.GetFolderPath(folderType),
					Title = UIStrings.titleInstallFolder
				})
				{
					if (browse.ShowDialog(Window) != CommonFileDialogResult.Ok)
					{
						return;
					}
					newFolder = browse.FileName;
				}
			}
			else
			{
				using (var browse = new System.Windows.Forms.FolderBrowserDialog
				{
					RootFolder = folderType,
					ShowNewFolderButton = true,
					Description = UIStrings.titleInstallFolder
				})
				{
					if (browse.ShowDialog(System.Windows.Forms.Control.FromHandle(Window)) != System.Windows.Forms.DialogResult.OK)
					{
						return;
					}
					newFolder = browse.SelectedPath;
				}
			}
			if (string.IsNullOrEmpty(newFolder))
			{
				return;
			}
			// Choosing a generic folder directly adds an XLSTAT subfolder, so C:\Program Files
			// becomes C:\Program Files\XLSTAT. The match is case-insensitive on the last path
			// segment. A trailing separator leaves that segment empty, so such a path is not
			// matched.
			if (new List<string> { "desktop", "documents", "program files", "program files (x86)" }.Contains(Path.GetFileName(newFolder).ToLower()))
			{
				newFolder = Path.Combine(newFolder, "XLSTAT");
			}
			InstallFolder = newFolder;

		}// BrowseForInstallFolder

		public void ShowLicense(IViewModel currentModel)
		{
			mLicenseModel.Open(RootModel, currentModel);
		}// ShowLicense

		public void LaunchInstallation(IViewModel origin)
		{
			if(!AgreementsAccepted)
			{ // nothing to be done if license is not accepted
				return;
			}
			// The scope warning must be added before HasMoreSteps is checked, because a warning
			// alone makes the chain below necessary.
			if(!InstallPerUser && PerUserInstalls.HasValues())
			{
				Requirements.Warnings.Add(new Warning("SCP", UIStrings.titleWarningScope, String.Format(UIStrings.textWarningScope, String.Join(", ", PerUserInstalls.GetValues())), ""));
			}
			else if(InstallPerUser)
			{// plan to add our username to those who installed XLSTAT-BA private
				// Recording the user name runs only on success; force is true, and a failed add is
				// only logged.
				FinalActions.PushBack(FinalActionScheduler.ExecuteOn.Success, (bool _) =>
				{
					if (!PerUserInstalls.Add(Environment.UserName, force: true))
					{
						Log("Failed to record per-user install.", LogLevel.Verbose);
					}
				});
			}
			if(HasMoreSteps())
			{
				// Warnings come before the R step. Planning happens only when the chain reaches
				// its end, and origin is handed to the root model together with the chain.
				var chain = new ItemChain<ContextualViewModelBase>(allowRewind: true);
				if(Requirements.Warnings.Count > 0)
				{
					new WarningViewModel(RootModel).LinkToChain(chain);
				}
				if(CanInstallR())
				{
					new RInstallationViewModel().LinkToChain(chain);
				}
				chain.EndReached += (_, __) =>
				{
					Plan(Operation.Installation);
				};
				RootModel.BindContextualViewModelsChain(chain, origin);
			}
			else
			{
				Plan(Operation.Installation);
			}
		}// LaunchInstallation

		#endregion// public methods

		#region event reactions

		private void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
		{
			// Only a fresh install (detect state Absent) is adjusted; other detect states keep the
			// engine's requests.
			if (RootModel.DetectState == DetectionState.Absent)
			{// handle sensitive per-package responses
				var packageId = e.PackageId;
				if(packageId == "NetFx40Web")
				{ // never uninstall the system-wide dependency (unlikely to be the cause of possible conflict)
					Log("Unselected .NET Fmwk installation.", LogLevel.Verbose);
					e.State = RequestState.None;
					return;
				}
				// With mixed Excel bitness, a requested package of the other bitness is forced
				// absent by package-id prefix, so only the chosen platform is installed.
				if(e.State == RequestState.Present && IsConflictedInstallation)
				{ // protect the current platform if we detected bitness conflict
					if (InstallForX86 && packageId.StartsWith("Msi.XLSTATx64"))
					{
						e.State = RequestState.ForceAbsent;
						Log("Unselected XLSTAT 64-bit installation.", LogLevel.Verbose);
					}
					else if (!InstallForX86 && packageId.StartsWith("Msi.XLSTATx86"))
					{
						e.State = RequestState.ForceAbsent;
						Log("Unselected XLSTAT 32-bit installation.", LogLevel.Verbose);
					}
				}
				// Per-machine with Store Excel: an absent UWP package is turned Present, and if no
				// Win32 Excel exists the 32-bit machine package is requested as well.
				if (Excel.HasExcelFromStore() && !InstallPerUser)
				{// if we cannot install the XLAM, at least protect users from getting nothing
					if(packageId == "Msi.XLSTATuwp" && e.State == RequestState.Absent)
					{
						e.State = RequestState.Present;
						Log("Selected XLSTAT for UWP Excel installation.", LogLevel.Verbose);
					}
					else if(!Excel.HasWin32Excel() && packageId == "Msi.XLSTATx86.Machine")
					{
						e.State = RequestState.Present;
						Log("Selected XLSTAT 32-bit for installation.", LogLevel.Verbose);
					}
				}
			}
		}// OnPlanPackageBegin

		#endregion
	}
}
