/*
 * A bindable form section with a label, a key, a height given as text and the list of field
 * controls it contains. Each setter notifies only when the value really changes. The controls are
 * the ControlViewModel instances that publish value updates through the event aggregator.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;

    public class SectionViewModel : BindableBase
    {
        string label;
        string key;
        List<ControlViewModel> controls;
        string height;

        public string Label
        {
            get => label;
            set
            {
                if (string.Equals(label, value, StringComparison.Ordinal)) return;
                label = value;
                OnPropertyChanged(nameof(Label));
            }
        }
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
        /// <summary>
        /// A plain List compared by reference, so in-place edits to the list are not announced;
        /// only assigning a new list raises Controls.
        /// </summary>
        public List<ControlViewModel> Controls
        {
            get => controls;
            set
            {
                if (Equals(controls, value)) return;
                controls = value;
                OnPropertyChanged(nameof(Controls));
            }
        }
        /// <summary>
        /// Kept as a string exactly as supplied; nothing here parses it into a number.
        /// </summary>
        public string Height
        {
            get => height;
            set
            {
                if (string.Equals(height, value, StringComparison.Ordinal)) return;
                height = value;
                OnPropertyChanged(nameof(Height));
            }
        }
    }
}
