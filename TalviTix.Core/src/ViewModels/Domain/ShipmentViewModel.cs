/*
 * A bindable key, value and message triple, used as the item type of a control's
 * TextServiceValues. Each setter notifies only when the text really changes.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;
    using System;

    public class ShipmentViewModel : BindableBase
    {
        string key;
        string value;
        string message;

        public string Key
        {
            get => key;
            set
            {
                if (string.Equals(key, value, StringComparison.Ordinal)) return;
                key = value;
                OnPropertyChanged(nameof(Key));
            }
        }
        public string Value
        {
            get => value;
            set
            {
                // The field and the setter parameter share a name, so this.value is needed to
                // reach the stored text.
                if (string.Equals(this.value, value, StringComparison.Ordinal)) return;
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal)) return;
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
    }
}
