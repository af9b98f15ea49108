/*
 * Wraps one attachment's id, name and URL for binding. When OpenAttachmentCommand runs, it
 * publishes itself through the event aggregator so that a subscriber such as TicketsPageViewModel
 * can open the URL. Each setter ignores a value that is ordinally equal to the current one, so
 * PropertyChanged fires only on a real change.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TalviTix.Core.Events;

namespace TalviTix.Core.ViewModels.Domain
{
    public class AttachmentViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;

        public AttachmentViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        private string id;
        public string Id
        {
            get => id;
            set
            {
                if (string.Equals(id, value, System.StringComparison.Ordinal))
                    return;

                id = value;
                OnPropertyChanged();
            }
        }

        private string attachmentName;
        public string AttachmentName
        {
            get => attachmentName;
            set
            {
                if (string.Equals(attachmentName, value, System.StringComparison.Ordinal))
                    return;

                attachmentName = value;
                OnPropertyChanged();
            }
        }

        private string url;

        /// <summary>
        /// Each read of this property builds a new DelegateCommand bound to OpenAttachment, and the
        /// command has no can-execute check.
        /// </summary>
        public DelegateCommand OpenAttachmentCommand => new DelegateCommand(OpenAttachment);

        public string Url
        {
            get => url;
            set
            {
                if (string.Equals(url, value, System.StringComparison.Ordinal))
                    return;

                url = value;

                OnPropertyChanged();
            }
        }

        private void OpenAttachment()
        {
            // The payload is the whole view model, so the handler reads Url from it at the moment
            // of publishing.
            eventAggregator.GetEvent<OpenAttachmentEvent>().Publish(this);
        }
    }
}
