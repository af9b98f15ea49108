/*
 * Holds one calling-code entry, with Name, Code and DialCode as separately notifying strings. When
 * SelectCallingCodeCommand runs, the entry publishes itself on SelectCallingCodeEvent. Setters
 * return early on an ordinally equal value, so bindings see PropertyChanged only for real changes.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using TalviTix.Core.Events;

namespace TalviTix.Core.ViewModels.Domain
{
    public class CallingCodeViewModel : BindableBase
    {
        private readonly IEventAggregator eventAggregator;

        public CallingCodeViewModel(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        private string name;
        public string Name
        {
            get => name;
            set
            {
                // The comparison is ordinal, so values that differ only in case still count as
                // changes and notify.
                if (string.Equals(name, value, System.StringComparison.Ordinal))
                    return;

                name = value;
                OnPropertyChanged();
            }
        }

        private string code;

        /// <summary>
        /// Each read of this property builds a new DelegateCommand, which can always execute.
        /// </summary>
        public DelegateCommand SelectCallingCodeCommand => new DelegateCommand(SelectCallingCode);

        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, System.StringComparison.Ordinal))
                    return;

                code = value;

                OnPropertyChanged();
            }
        }

        private string dialCode;
        public string DialCode
        {
            get => dialCode;
            set
            {
                if (string.Equals(dialCode, value, System.StringComparison.Ordinal))
                    return;

                dialCode = value;

                OnPropertyChanged();
            }
        }

        private void SelectCallingCode()
        {
            // Subscribers receive the entire entry, so they can read both Code and DialCode from
            // one payload.
            eventAggregator.GetEvent<SelectCallingCodeEvent>().Publish(this);
        }
    }
}
