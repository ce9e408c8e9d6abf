/*
 * Turns the root model's LastError into text and a document for the error screen. When LastError
 * changes, the result code of a burn failure is first reclassified into a more specific Error
 * where one of the listed codes matches. After that, ErrorMessage, ErrorDocument and Enabled are
 * re-announced. ErrorMessage picks a localized string for each error. For a burn failure,
 * GetBurnErrorMessage builds the text from the stored hex code, any engine error data and the
 * planned action.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace InstallerUX.Models
{
	using Localization;
	using static InstallationState;
	using static DetectionState;
	using static XLSTATBA;

	internal class ErrorViewModel : PhaseViewModelBase
	{
		#region ctor

		/// <summary>
		/// Message last rendered into _cacheDoc; ErrorDocument compares it with the current message
		/// to decide whether to rebuild the document.
		/// </summary>
		private string _cacheErr = "";
		private FlowDocument _cacheDoc;

		public ErrorViewModel(RootModel mainModel)
		{
			mMainModel = mainModel;
			mMainModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnMainPropertyChanged);
		}

		#endregion// ctor

		#region public members

		public ICommand CloseCommand
		{
			get
			{
				if (mCloseCommand == null)
				{
					mCloseCommand = new RelayCommand(
						param => { View.Close(); }
					);
				}
				return mCloseCommand;
			}
		}
		public ICommand ContactSupportCommand
		{
			get
			{
				if (mContactSupportCommand == null)
				{
					mContactSupportCommand = new RelayCommand(
						param => { Open(UIStrings.urlSupport); }
					);
				}
				return mContactSupportCommand;
			}
		}

		public void OnMainPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "LastError")
			{
				ProcessErrorCode(mMainModel.LastError);
				OnPropertyChanged("ErrorMessage");
				OnPropertyChanged("ErrorDocument");
				OnPropertyChanged("Enabled");
			}
		}

		#region properties

		// compute whether we have something to report to the user
		public override bool Enabled
		{
			get
			{
				return mMainModel.LastError != Error.None;
			}
		}

		public override bool Embedded { get { return true; } }

		public string ErrorMessage
		{
			get
			{
				switch (mMainModel.LastError)
				{
					case Error.BurnFailure:
						return GetBurnErrorMessage();
					case Error.NoExcel:
						return UIStrings.errorNoExcel;
					case Error.OldVersionDetected:
						return UIStrings.errorHasOldVersion;
					case Error.NoPreviousInstallInfo:
						return UIStrings.errorNoUpgradeInfo;
					case Error.DowngradeDetected:
						return String.Format(UIStrings.errorDowngrade, mMainModel.InstalledVersion.ToString());
					case Error.InstalledVersionConflict:
						return UIStrings.errorInstallVersionConflict;
					case Error.Cancelled:
						return UIStrings.errorCanceled;
					case Error.AccessDenied:
						// The no-admin hint is added only when IsNo is true for the current user's
						// admin status.
						var result = UIStrings.errorAccessDenied;
						if (PermissionHelper.CurrentUserIsAdmin.IsNo())
						{
							result += " " + UIStrings.errorNoAdmin;
						}
						return result;
					case Error.BundleCorrupted:
						return UIStrings.errorCorrupted;
					case Error.InsufficientRights:
						return UIStrings.errorInsufficientRights;
					case Error.RestartRequired:
						return UIStrings.errorRestartRequired;
					case Error.RestrictedByPolicy:
						return UIStrings.errorPolicyRestricted;
					case Error.DiskIsFull:
						return UIStrings.errorDiskFull;
					default:
						return "";
				}
			}
		}

		public FlowDocument ErrorDocument
		{
			get {
				var errMsg = ErrorMessage;
				// Rebuilds when nothing is cached, when the cached text is empty, or when the text
				// has changed. An empty message is therefore rebuilt on every read, while the same
				// non-empty message returns the cached document.
				if (_cacheDoc == null || String.IsNullOrEmpty(_cacheErr) || _cacheErr != errMsg)
				{
					_cacheErr = errMsg;
					_cacheDoc = FlowDocumentGenerator.TextWithLinks(errMsg);
				}
				return _cacheDoc;
			}
		}

		#endregion

		#endregion

		#region private methods

		/// <summary>
		/// Only burn failures are examined. Context.Result is formatted as uppercase hex,
		/// lowercased and prefixed with 0x, so a result whose hex form is 80070570 becomes
		/// 0x80070570 and maps to BundleCorrupted. Codes that match none of the listed values keep
		/// BurnFailure. mErrorHexCode is written only here and is read by GetBurnErrorMessage.
		/// </summary>
		private void ProcessErrorCode(Error error)
		{
			if (error != Error.BurnFailure)
			{
				return;
			}
			mErrorHexCode = "0x" + Context.Result.ToString("X").ToLower();
			if (mErrorHexCode == "0x80070642")
			{
				Context.Error = Error.Cancelled;
				return;
			}
			if (mErrorHexCode == "0x80070005" || mErrorHexCode == "0x8007051b")
			{
				Context.Error = Error.AccessDenied;
				return;
			}
			if (mErrorHexCode == "0x80070570")
			{
				Context.Error = Error.BundleCorrupted;
				return;
			}
			if (mErrorHexCode == "0x8007015e")
			{
				Context.Error = Error.RestartRequired;
				return;
			}
			if (mErrorHexCode == "0x80070659")
			{
				Context.Error = Error.RestrictedByPolicy;
				return;
			}
			if (mErrorHexCode == "0x80070070")
			{
				Context.Error = Error.DiskIsFull;
				return;
			}
		}// processErrorCode

		private string GetBurnErrorMessage()
		{
			var message = "";
			// The code is shown for every value except 0x80070643, and engine error text is
			// appended when present. For example, an Uninstall with 0x80070643 and no error data
			// returns just UIStrings.errorUninstall.
			if (mErrorHexCode != "0x80070643")
			{
				message = " " + String.Format(UIStrings.errorCode, mErrorHexCode);
			}
			var data = Context.LastErrorData;
			if (data != null && !String.IsNullOrEmpty(data.Message))
			{
				message += " " + data.Message;
			}
			switch (Context.PlannedAction)
			{
				// Install failures add the no-admin hint when IsNo is true for admin status, and
				// the restart hint otherwise.
				case LaunchAction.Install:
					var firstPart = UIStrings.errorInstall;
					if (PermissionHelper.CurrentUserIsAdmin.IsNo())
					{
						firstPart += " " + UIStrings.errorNoAdmin;
					}
					else
					{
						firstPart += " " + UIStrings.errorPleaseRestart;
					}
					return firstPart + message;
				case LaunchAction.Repair:
					return UIStrings.errorRepair + message;
				case LaunchAction.Uninstall:
					return UIStrings.errorUninstall + message;
				case LaunchAction.UpdateReplace:
				case LaunchAction.UpdateReplaceEmbedded:
					return UIStrings.errorUpdate + message;
				default:
					return UIStrings.errorUnknown + message;
			}
		}

		#endregion

		#region private members

		private readonly RootModel mMainModel;
		private ICommand mContactSupportCommand;
		private ICommand mCloseCommand;
		private string mErrorHexCode = "";

		#endregion

	}// class: ErrorViewModel
}// namespace InstallerUX.Models
