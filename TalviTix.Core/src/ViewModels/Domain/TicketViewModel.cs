/*
 * Bindable ticket row that also exposes commands for acting on it. The edit, select and view
 * commands publish this instance through the event aggregator to whichever subscriber handles
 * those events. The QR code and delete commands call straight back into the owning
 * TicketsPageViewModel, passing the ticket's Id or TicketNumber. Each command property builds a
 * new DelegateCommand on every read, so the setters for Id, TicketNumber and the owner also raise
 * change notifications for the affected commands, prompting bindings to fetch fresh commands.
 */
namespace TalviTix.Core.ViewModels.Domain
{
    using System;
    using System.Collections.ObjectModel;
    using Events;
    using Infrastructure.Enumerations;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;

    public class TicketViewModel : BindableBase
    {
        /// <summary>
        /// Injected once through the constructor; every event this row publishes goes through it.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        private TicketStatus status;
        private string qrCodeUrl;
        private string attachments;
        private ObservableCollection<TicketCellViewModel> ticketCells;
        private string ticketNumber;
        private string id;
        private TicketsPageViewModel ticketsPageViewModel;

        /// <summary>
        /// Assigns the owner through its property, so a non-null owner raises the command
        /// notifications even during construction, before any binding is listening.
        /// </summary>
        public TicketViewModel(IEventAggregator eventAggregator, TicketsPageViewModel ticketsPageViewModel)
        {
            this.eventAggregator = eventAggregator;
            this.TicketsViewModel = ticketsPageViewModel;
        }

        public TicketStatus Status
        {
            get => this.status;
            set
            {
                if (this.status == value)
                {
                    return;
                }

                this.status = value;
                this.OnPropertyChanged(nameof(this.Status));
            }
        }

        public string QRCodeUrl
        {
            get => this.qrCodeUrl;
            set
            {
                if (Equals(this.qrCodeUrl, value))
                {
                    return;
                }

                this.qrCodeUrl = value;
                this.OnPropertyChanged(nameof(this.QRCodeUrl));
            }
        }

        public string Attachments
        {
            get => this.attachments;
            set
            {
                if (Equals(this.attachments, value))
                {
                    return;
                }

                this.attachments = value;
                this.OnPropertyChanged(nameof(this.Attachments));
            }
        }

        public ObservableCollection<TicketCellViewModel> TicketCells
        {
            get => this.ticketCells;
            set
            {
                if (Equals(this.ticketCells, value))
                {
                    return;
                }

                this.ticketCells = value;
                this.OnPropertyChanged(nameof(this.TicketCells));
            }
        }

        public string TicketNumber
        {
            get => this.ticketNumber;
            set
            {
                if (Equals(this.ticketNumber, value))
                {
                    return;
                }

                this.ticketNumber = value;
                // DeleteTicket reads TicketNumber, so the delete command is announced as changed
                // together with the number.
                this.OnPropertyChanged(nameof(this.DeleteTicketCommand));
                this.OnPropertyChanged(nameof(this.TicketNumber));
            }
        }

        public string Id
        {
            get => this.id;
            internal set
            {
                if (Equals(this.id, value))
                {
                    return;
                }

                this.id = value;
                // OpenQrCode passes Id to the owner, so that command is re-announced whenever Id
                // changes.
                this.OnPropertyChanged(nameof(this.OpenQrCodeCommand));
                this.OnPropertyChanged(nameof(this.Id));
            }
        }

        public TicketsPageViewModel TicketsViewModel
        {
            get => this.ticketsPageViewModel;
            set
            {
                if (Equals(this.ticketsPageViewModel, value))
                {
                    return;
                }

                this.ticketsPageViewModel = value;
                // Both the QR and the delete commands call into the owner, so both are
                // re-announced when the owner changes.
                this.OnPropertyChanged(nameof(this.OpenQrCodeCommand));
                this.OnPropertyChanged(nameof(this.DeleteTicketCommand));
                this.OnPropertyChanged(nameof(this.TicketsViewModel));
            }
        }

        public DelegateCommand EditTicketCommand
        {
            // A new command is created on every read; with no CanExecute delegate, it can always
            // execute.
            get { return new DelegateCommand(EditTicket); }
        }

        private void EditTicket()
        {
            // Publishes this view model itself, so a subscriber gets the live object and all its
            // current properties.
            this.eventAggregator.GetEvent<EditTicketEvent>().Publish(this);
        }

        public DelegateCommand OpenQrCodeCommand
        {
            get { return new DelegateCommand(OpenQrCode); }
        }

        private void OpenQrCode()
        {
            // The null-conditional operator skips the call when there is no owner; a null Id is
            // still passed through when an owner exists.
            this.TicketsViewModel?.OpenQrCode(this.Id);
        }

        public DelegateCommand DeleteTicketCommand
        {
            get { return new DelegateCommand(DeleteTicket); }
        }

        private void DeleteTicket()
        {
            Console.Write(this.TicketNumber);
            // Requires a non-null TicketsViewModel, because the owner is dereferenced directly;
            // the ticket is identified by TicketNumber rather than Id.
            this.TicketsViewModel.DeleteTicket(this.TicketNumber);
        }

        public DelegateCommand SelectTicketCommand
        {
            // Publishes this same instance as the SelectTicketEvent payload, so subscribers
            // receive the object itself and not a copy.
            get { return new DelegateCommand(() => this.eventAggregator.GetEvent<SelectTicketEvent>().Publish(this)); }
        }

        public DelegateCommand ViewTicketCommand
        {
            get { return new DelegateCommand(ViewTicket); }
        }

        private void ViewTicket()
        {
            // Like edit and select, viewing is handed off to event subscribers instead of calling
            // the owner directly.
            this.eventAggregator.GetEvent<ViewTicketEvent>().Publish(this);
        }
    }
}
