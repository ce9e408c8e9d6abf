/*
 * Failure codes the installer can report, with Undefined at -1, None at 0 and the rest counting up
 * from 1.
 */
using System;

namespace InstallerUX{

	public enum Error
	{
		/// <summary>
		///  Undefined error
		/// </summary>
		Undefined = -1,
		/// <summary>
		///  No error
		/// </summary>
		None = 0,

		BurnFailure = 1,

		NoExcel = 2,

		OldVersionDetected = 3,

		NoPreviousInstallInfo = 4,

		DowngradeDetected = 5,

		InstalledVersionConflict = 6,

		/// <summary>
		/// Obsolete with error set to true makes any use of this member and the next two a compile
		/// error, while their numbers stay reserved.
		/// </summary>
		[Obsolete("Excel UWP is now supported by this installer.", true)]
		ExcelUWPOnly = 7,

		[Obsolete("Windows 7 SP1 is no longer required as we bundle VC2017", true)]
		WindowsUpdateRequired = 8,

		[Obsolete("VC2017 no longer bundled into this installer.", true)]
		VS2017InstallFailed = 9,

		Cancelled = 10,

		AccessDenied = 11,

		BundleCorrupted = 12,

		InsufficientRights = 13,

		RestartRequired = 14,

		RestrictedByPolicy = 15,

		DiskIsFull = 16,
	}

}
