/*
 * A bindable item used in a control's Data list, holding a stored Value, a display Label, image
 * URLs, and selection and read-only flags. ControlViewModel copies Value into its CurrentValue
 * when the item is selected, and AddData creates items that set only Value. Each setter notifies
 * only on a real change.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;
    using System;

    public class DataViewModel : BindableBase
    {
        string value;
        string label;
        string imageUrl;
        string selectedImageUrl;
        bool isSelected;
        bool isReadOnly;

        /// <summary>
        /// The part that a control keeps as its CurrentValue when this item is chosen.
        /// </summary>
        public string Value
        {
            get => value;
            set
            {
                if (string.Equals(this.value, value, StringComparison.Ordinal)) return;
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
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
        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                if (string.Equals(imageUrl, value, StringComparison.Ordinal)) return;
                imageUrl = value;
                OnPropertyChanged(nameof(ImageUrl));
            }
        }
        public string SelectedImageUrl
        {
            get => selectedImageUrl;
            set
            {
                if (string.Equals(selectedImageUrl, value, StringComparison.Ordinal)) return;
                selectedImageUrl = value;
                OnPropertyChanged(nameof(SelectedImageUrl));
            }
        }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public bool IsReadOnly
        {
            get => isReadOnly;
            set
            {
                if (isReadOnly == value) return;
                isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Returns the Label, so views that show items by their string form display the label.
        /// Items built by AddData have no Label, so they return null.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
