/*
 * Wraps the list it is given rather than a copy, so Add also grows the caller's list. Every
 * warning in it, passed in or added later, is subscribed to, and only a change of its Acknowledged
 * property is turned into a change of AcknowledgedAll.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace InstallerUX
{
    /// <summary>
    /// The warnings shown before an installation. Raises PropertyChanged("AcknowledgedAll")
    /// whenever one of its warnings is acknowledged or a warning is added.
    /// </summary>
    public class WarningList : PropertyNotifyBase
    {
        private List<Warning> mItems;

        public WarningList(List<Warning> warnings)
        {
            // A null list becomes an empty one, for which AcknowledgedAll is true, since All holds
            // over no items.
            mItems = warnings ?? new List<Warning>();
            mItems.ForEach(w => w.PropertyChanged += OnWarningPropertyChanged);
        }

        public int Count { get { return mItems.Count; } }

        public IEnumerable<Warning> Items { get { return mItems; } }

        public bool AcknowledgedAll { get { return mItems.All(w => w.Acknowledged); } }

        public void Add(Warning warning)
        {
            mItems.Add(warning);
            warning.PropertyChanged += OnWarningPropertyChanged;
            OnPropertyChanged("Count");
            OnPropertyChanged("AcknowledgedAll");
        }

        void OnWarningPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes of a warning are not passed on.
            if (e.PropertyName == "Acknowledged")
                OnPropertyChanged("AcknowledgedAll");
        }
    }
}
