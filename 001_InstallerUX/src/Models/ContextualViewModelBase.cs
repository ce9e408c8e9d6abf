/*
 * Base for view models shown as contextual steps, either linked into an ItemChain or opened on
 * their own over the RootModel. LinkToChain appends the model to the chain and takes the chain's
 * Next and Previous commands. Open binds the model to the root model, disables Next, and makes
 * Previous unbind it with returnTo. IsFirst and IsLast ask the chain, and both are true when the
 * model is not chained.
 */
using System.Linq;
using System.Windows.Input;

namespace InstallerUX.Models
{
	public abstract class ContextualViewModelBase : PropertyNotifyBase, IViewModel
	{
		private ItemChain<ContextualViewModelBase> mChain;

		#region methods

		public ContextualViewModelBase LinkToChain(ItemChain<ContextualViewModelBase> chain)
		{
			mChain = chain;
			chain.Append(this);
			CommandNext = chain.CommandNext;
			CommandPrevious = chain.CommandPrevious;
			return this;
		}// LinkToChain

		/// <summary>No need to use this if already chained.</summary>
		public ContextualViewModelBase Open(RootModel rootModel, IViewModel returnTo = null)
		{
			rootModel.BindContextualModel(this);
			CommandNext = new RelayCommand(param => { }, /* enable */ param => false);
			CommandPrevious = new RelayCommand(param => { rootModel.UnbindContextualModel(returnTo); });
			return this;
		}// Open
		
		#endregion// methods

		#region abstract

		public abstract bool Embedded { get; }

		#endregion

		#region properties

		public bool IsFirst { get { if (mChain == null) return true; else return mChain.IsFirst(this); } }

		public bool IsLast { get { if (mChain == null) return true; else return mChain.IsLast(this); }}

		public	ICommand		CommandNext		{ get; private set; }
		public ICommand		CommandPrevious	{ get; private set; }

		#endregion

	}// ContextualViewModelBase
}// namespace InstallerUX.Models
