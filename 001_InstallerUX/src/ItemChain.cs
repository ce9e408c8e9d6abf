using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace InstallerUX
{
    /// <summary>
    /// An ordered chain of items walked with CommandNext and CommandPrevious. The position starts
    /// before the first item: Next shows the first item, Next on the last raises EndReached, and
    /// Previous on the first raises OriginReached when rewinding is allowed.
    /// </summary>
    public class ItemChain<T> where T : class
    {
        private List<T> mItems = new List<T>();
        private int mPosition = -1;
        private bool mAllowRewind;

        public ItemChain(bool allowRewind)
        {
            mAllowRewind = allowRewind;
            CommandNext = new RelayCommand(_ => MoveTo(mPosition + 1), _ => mItems.Count > 0 && mPosition < mItems.Count);
            CommandPrevious = new RelayCommand(_ => MoveTo(mPosition - 1), _ => mPosition > 0 || (mPosition == 0 && mAllowRewind));
        }

        public event EventHandler<T> ItemAdded;
        public event EventHandler<T> ItemChanged;
        public event EventHandler OriginReached;
        public event EventHandler EndReached;

        public ICommand CommandNext { get; private set; }
        public ICommand CommandPrevious { get; private set; }

        public void Append(T item)
        {
            mItems.Add(item);
            ItemAdded?.Invoke(this, item);
        }

        public bool IsFirst(T item)
        {
            return mItems.Count > 0 && mItems[0] == item;
        }

        public bool IsLast(T item)
        {
            return mItems.Count > 0 && mItems[mItems.Count - 1] == item;
        }

        private void MoveTo(int position)
        {
            mPosition = position;
            if (position < 0)
            {
                mPosition = -1;
                OriginReached?.Invoke(this, EventArgs.Empty);
            }
            else if (position >= mItems.Count)
            {
                mPosition = mItems.Count;
                EndReached?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                ItemChanged?.Invoke(this, mItems[position]);
            }
        }
    }
}
