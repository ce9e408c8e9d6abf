/*
 * A bindable notice with an id, title, detail text and optional link. Id, Title and Details are
 * fixed at construction, while DetailsLink and Acknowledged can change. Only Acknowledged raises a
 * change notification, so HasLink is not re-announced when DetailsLink changes.
 */
using System;

namespace InstallerUX
{
    public class Warning : PropertyNotifyBase
    {
        public Warning(string id, string title, string message, string link = "")
        {
            Id = id;
            Title = title;
            Details = message;
            DetailsLink = link;
        }

        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Details { get; private set; }
        public string DetailsLink { get; set; }

        public bool HasLink { get { return !String.IsNullOrEmpty(DetailsLink); } }

        private bool acknowledged_;
        public bool Acknowledged
        {
            get { return acknowledged_; }
            set
            {
                // Assigning the current value raises no event.
                if (acknowledged_ != value)
                {
                    acknowledged_ = value;
                    OnPropertyChanged("Acknowledged");
                }
            }
        }
    }
}
