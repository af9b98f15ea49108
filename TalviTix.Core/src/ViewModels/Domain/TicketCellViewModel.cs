/*
 * Bindable title/value pair for one cell of a ticket, with each setter raising PropertyChanged
 * only when the string changes.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using Prism.Mvvm;

    public class TicketCellViewModel : BindableBase
    {
        private string cellTitle;
        private string cellValue;

        public string CellTitle
        {
            get => this.cellTitle;
            set
            {
                // String equality is ordinal, so changing "A" to "a" counts as a change, while
                // setting the same text again does not.
                if (Equals(this.cellTitle, value))
                {
                    return;
                }

                this.cellTitle = value;
                this.OnPropertyChanged(nameof(this.CellTitle));
            }
        }

        public string CellValue
        {
            get => this.cellValue;
            set
            {
                if (Equals(this.cellValue, value))
                {
                    return;
                }

                this.cellValue = value;
                this.OnPropertyChanged(nameof(this.CellValue));
            }
        }
    }
}
