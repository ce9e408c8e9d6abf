/*
 * Base class for bindable objects. It raises INotifyPropertyChanged and offers Set helpers that
 * assign a backing field and notify only when the default equality comparer sees a different
 * value. SetIf adds a predicate the new value must pass. PropagateChanges relays a named
 * notification from another instance as a local one.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;

namespace InstallerUX
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        protected PropertyNotifyBase()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            var property = TypeDescriptor.GetProperties(this)[propertyName];
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate first, so an unsubscription between the null check and the call
            // cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        protected bool Set<T>(ref T field, T value, string property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(property);
            return true;
        }

        /// <summary>
        /// Lets one assignment notify several names, e.g. a value and a property derived from it. A
        /// call with a single name binds to the non-params overload.
        /// </summary>
        protected bool Set<T>(ref T field, T value, params string[] properties)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            foreach (var prop in properties)
            {
                OnPropertyChanged(prop);
            }

            return true;
        }

        protected bool SetIf<T>(ref T field, T value, string property, System.Func<T, bool> predicate)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            // The predicate is checked only after the equality test. A rejected value leaves the
            // field unchanged and raises no event.
            if (!predicate(value)) return false;

            field = value;
            OnPropertyChanged(property);
            return true;
        }

        protected void PropagateChanges(PropertyNotifyBase other, string propertyName, string localProperty = null)
        {
            if (other == null || propertyName == null)
                return;

            if (localProperty == null)
                localProperty = propertyName;

            // The subscription is never removed. The lambda captures this instance, so the other
            // object keeps it reachable for as long as the other object lives.
            other.PropertyChanged += (sender, e) => {
                if (e.PropertyName == propertyName)
                    OnPropertyChanged(localProperty);
            };
        }
    }
}
