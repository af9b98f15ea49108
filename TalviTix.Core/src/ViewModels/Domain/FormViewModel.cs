/*
 * A bindable form tied to a ticket id and holding an ordered list of steps. Both setters notify
 * only when the value really changes.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using System.Collections.Generic;
    using Prism.Mvvm;
    using System;

    public class FormViewModel : BindableBase
    {
        string ticketId;
        List<StepViewModel> steps;

        public string TicketId
        {
            get => ticketId;
            set
            {
                if (string.Equals(ticketId, value, StringComparison.Ordinal)) return;
                ticketId = value;
                OnPropertyChanged(nameof(TicketId));
            }
        }
        /// <summary>
        /// A plain List compared by reference, so adding or removing steps in place raises no
        /// notification; only assigning a new list does.
        /// </summary>
        public List<StepViewModel> Steps
        {
            get => steps;
            set
            {
                if (Equals(steps, value)) return;
                steps = value;
                OnPropertyChanged(nameof(Steps));
            }
        }
    }
}
