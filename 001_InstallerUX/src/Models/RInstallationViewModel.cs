/*
 * Chained step exposing Bundle.InstallR; the setter writes through and raises a change only when
 * the value differs.
 */
namespace InstallerUX.Models
{
	using static XLSTATBA;

	internal class RInstallationViewModel : ContextualViewModelBase
	{
		public bool InstallR
		{
			get
			{
				return Bundle.InstallR;
			}
			set
			{
				if (value != Bundle.InstallR)
				{
					Bundle.InstallR = value;
					OnPropertyChanged("InstallR");
				}
			}
		}
		public override bool Embedded
		{
			get
			{
				return true;
			}
		}
	}
}
