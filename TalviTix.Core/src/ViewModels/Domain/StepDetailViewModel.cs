/*
 * Bindable detail of one step: an id, a label, a list of SectionViewModel entries and a ticket
 * status string. Each setter compares the new value with the stored one and returns early on a
 * match, so only real changes raise PropertyChanged.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using System.Collections.Generic;
    using Prism.Mvvm;

    public class StepDetailViewModel : BindableBase
    {
        private string id;
        private List<SectionViewModel> sections;
        private string label;
        private string ticketStatus;

        public string Id
        {
            get => this.id;
            set
            {
                if (Equals(this.id, value))
                {
                    return;
                }

                this.id = value;
                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        public List<SectionViewModel> Sections
        {
            get => this.sections;
            set
            {
                // Equals on a List compares references, so changing the same list in place and
                // reassigning it raises no notification; a plain List also reports no item changes
                // to bindings.
                if (Equals(this.sections, value))
                {
                    return;
                }

                this.sections = value;
                this.OnPropertyChanged(nameof(this.Sections));
            }
        }

        public string Label
        {
            get => this.label;
            set
            {
                if (Equals(this.label, value))
                {
                    return;
                }

                this.label = value;
                this.OnPropertyChanged(nameof(this.Label));
            }
        }

        public string TicketStatus
        {
            get => this.ticketStatus;
            // Only code in this assembly can set the status; other code can only read it.
            internal set
            {
                if (Equals(this.ticketStatus, value))
                {
                    return;
                }

                this.ticketStatus = value;
                this.OnPropertyChanged(nameof(this.TicketStatus));
            }
        }
    }
}
