/*
 * Contextual step that shows the license for the current culture, falls back to a generated
 * no-license text, and prints the license on request.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace InstallerUX.Models
{
	using static XLSTATBA;

	internal class LicenseViewModel : ContextualViewModelBase
	{
		public LicenseViewModel()
		{
			PrintCommand = new RelayCommand(p => PrintLicense());
		}// ctor

		#region properties

		public ICommand PrintCommand { get; private set; }

		public FlowDocument LicenseDocument
		{
			get
			{
				// Looked up on every read, so display and printing each fetch the document anew.
				var license = Licenses.GetCurrentCultureLicense();
				if (license == null)
					return FlowDocumentGenerator.TextWithLinks(Localization.UIStrings.textNoLicense);
				else
				return license.Document;
			}
		}// LicenseDocument
		public override bool Embedded { get { return true; } }
		#endregion

		#region private methods

		private void PrintLicense()
		{
			// Printing failures are caught and shown in an error message box, using the errorCode
			// format with the exception message.
			try
			{
				var printer = new FlowDocumentPrinter(LicenseDocument);
				printer.Print();
			}
			catch(Exception ex)
			{
				MessageBox.Show(String.Format(Localization.UIStrings.errorCode, ex.Message), "", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		#endregion

	}// class: LicenseViewModel
}// namespace InstallerUX.Models
