/*
 * Drives the final screen after the engine applies its plan. The constructor subscribes to
 * root-model changes and to the engine's ApplyComplete event. OnApplyComplete records the status,
 * then either marks the install Applied or reports a BurnFailure, and it closes or shuts down the
 * UI in non-full display modes. Enabled follows the root's error and install state, and the launch
 * command schedules the program start before it closes the window.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.ComponentModel;
using System.Windows.Input;

namespace InstallerUX.Models
{
	using Localization;
	using static XLSTATBA;

	internal class EndViewModel : PhaseViewModelBase
	{
		private RootModel mRootModel;

		private ICommand mLaunchCommand;
		private ICommand mCloseCommand;

		#region ctor

		public EndViewModel(RootModel rootModel)
		{
			mRootModel = rootModel;
			mRootModel.PropertyChanged += new PropertyChangedEventHandler(OnRootPropertyChanged);

			Instance.ApplyComplete += OnApplyComplete;
		}// ctor
		#endregion

		#region properties

		public ICommand LaunchProgramCommand
		{
			get
			{
				if (mLaunchCommand == null)
				{
					mLaunchCommand = new RelayCommand(
						// on execute
						param => { LaunchAndClose(); }
					);
				}
				return mLaunchCommand;
			}
		}

		public ICommand CloseCommand
		{
			get
			{
				if (mCloseCommand == null)
				{
					mCloseCommand = new RelayCommand(
						// on execute
						param => { View.Close(); }
					);
				}
				return mCloseCommand;
			}
		}

		public override bool Embedded { get { return true; } }
		public override bool Enabled
		{
			get
			{
				return mRootModel.LastError == Error.None && mRootModel.InstallState == InstallationState.Applied;
			}
		}
		/// <summary>
		/// Launching is offered only after an Install run with the full UI; every other planned
		/// action or display mode gives false.
		/// </summary>
		public bool LaunchEnabled
		{
			get
			{
				if (Context.PlannedAction == LaunchAction.Install)
					return Bundle.Command.Display == Display.Full;
				else
					return false;
			}
		}// LaunchEnabled

		public string Message
		{
			get
			{
				switch (Context.PlannedAction)
				{
					case LaunchAction.Install:
						return UIStrings.textEndingInstalled;
					case LaunchAction.Repair:
						return UIStrings.textEndingRepair;
					case LaunchAction.Uninstall:
						return UIStrings.textEndingUninstall;
					case LaunchAction.UpdateReplace:
					case LaunchAction.UpdateReplaceEmbedded:
						return UIStrings.textEndingUpdate;
					default:
						return UIStrings.textEndingUnknown;
				}
			}
		}// Message
		#endregion// properties

		#region private methods

		/// <summary>
		/// Path.Combine throws when InstallFolder is null or holds invalid characters, so the catch
		/// falls back to excel.exe. The start is queued on FinalActions with ExecuteOn.Always and
		/// is not run here, so the window is closed first.
		/// </summary>
		private void LaunchAndClose()
		{
			string execPath;
			try
			{
				execPath = System.IO.Path.Combine(Bundle.InstallFolder, "XLSTATSTART.exe");
			}
			catch
			{
				execPath = "excel.exe";
			}
			FinalActions.PushFront(FinalActionScheduler.ExecuteOn.Always, (bool _) =>
			{
				Open(execPath);
			});
			View.Close();
		}
		#endregion

		#region event reactions

		private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			Context.Result = e.Status;

			if (Hresult.Succeeded(e.Status))
			{
				mRootModel.InstallState = InstallationState.Applied;
				// Non-full display: passive mode closes the window through the dispatcher, and any
				// other mode shuts the dispatcher down directly. Both return before the
				// UpdateReplace check.
				if (Bundle.Command.Display != Display.Full)
				{ // in the background maintenance mode
					if (Bundle.Command.Display == Display.Passive)
					{
						Log("Closing the window for non-interactive install", LogLevel.Verbose);
						Dispatcher.BeginInvoke(new Action(View.Close));
						return;
					}
					Dispatcher.InvokeShutdown();
					return;
				}
				if (Context.PlannedAction == LaunchAction.UpdateReplace)
				{ // don't conclude with separate window, but close
					Log("Closing the window since update successful.", LogLevel.Verbose);
					Dispatcher.BeginInvoke(new Action(View.Close));
				}
			}
			else
			{
				mRootModel.HandleError(Error.BurnFailure);
			}
		}// OnApplyComplete

		private void OnRootPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DetectState" || e.PropertyName == "InstallState" || e.PropertyName == "LastError")
			{
				OnPropertyChanged("Enabled");
			}
		}
		#endregion

	}// class: EndViewModel
}
