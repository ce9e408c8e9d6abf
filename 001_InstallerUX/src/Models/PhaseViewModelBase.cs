/*
 * Base for screen models that report whether their phase currently applies and whether they are
 * embedded.
 */
namespace InstallerUX.Models
{
	public abstract class PhaseViewModelBase : PropertyNotifyBase, IViewModel
	{
		#region abstract
		
		public abstract bool Enabled { get; }

		public abstract bool Embedded { get; }

		#endregion
	}// class: PhaseViewModelBase
}// namespace InstallerUX.Models
