/*
 * Shows a ticket's QR code and its descriptive text. When the page is navigated to with a
 * "ticketId" parameter, it fetches the QR data from the tickets repository and binds each field.
 * IsLoading is true while the request runs. A reply without data, or any exception, sends the user
 * back to the previous page.
 */
using System;
using Prism.Navigation;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Core.ViewModels
{
    public class TicketQrPageViewModel : ViewModelBase
    {
        private bool isLoading;
        private string primaryDescription;
        private string secondaryDescription;
        private string qrCode;
        private string ticketNumber;

        private ITicketsRepository ticketsRepository;

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }

            set
            {
                if (this.isLoading == value)
                {
                    return;
                }

                this.isLoading = value;
                this.OnPropertyChanged(nameof(this.IsLoading));
            }
        }

        public string PrimaryDescription
        {
            get
            {
                return this.primaryDescription;
            }

            set
            {
                if (string.Equals(this.primaryDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.primaryDescription = value;
                this.OnPropertyChanged(nameof(this.PrimaryDescription));
            }
        }

        public string SecondaryDescription
        {
            get
            {
                return this.secondaryDescription;
            }

            set
            {
                if (string.Equals(this.secondaryDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.secondaryDescription = value;
                this.OnPropertyChanged(nameof(this.SecondaryDescription));
            }
        }

        public string QrCode
        {
            get
            {
                return this.qrCode;
            }

            set
            {
                if (string.Equals(this.qrCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.qrCode = value;
                this.OnPropertyChanged(nameof(this.QrCode));
            }
        }

        public string TicketNumber
        {
            get
            {
                return this.ticketNumber;
            }

            set
            {
                if (string.Equals(this.ticketNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.ticketNumber = value;
                this.OnPropertyChanged(nameof(this.TicketNumber));
            }
        }

        public ITicketsRepository TicketsRepository
        {
            get { return this.ticketsRepository; }

            set
            {
                if (object.Equals(this.ticketsRepository, value))
                {
                    return;
                }

                this.ticketsRepository = value;
                this.OnPropertyChanged(nameof(this.TicketsRepository));
            }
        }

        /// <summary>
        /// The constructor stores the repository through the TicketsRepository property, so that
        /// setter's equality check and change notification run. The httpClientService argument is
        /// not kept.
        /// </summary>
        public TicketQrPageViewModel(INavigationService navigationService, IHttpClientService httpClientService, ITicketsRepository ticketsRepository) : base(navigationService)
        {
            this.Title = "Qr Page";
            this.TicketsRepository = ticketsRepository;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Loading starts only when the "ticketId" value is non-null. The method is async void,
            // so OnNavigatedTo returns before the data arrives.
            if (parameters["ticketId"] != null)
            {
                this.LoadTicketQr(parameters["ticketId"].ToString());
            }
        }

        /// <summary>
        /// Every exception is caught here because an async void method cannot pass one back to its
        /// caller. The finally block resets IsLoading even after navigating back.
        /// </summary>
        private async void LoadTicketQr(string ticketId)
        {
            try
            {
                this.IsLoading = true;

                var response = await this.TicketsRepository.GetQrData(ticketId);

                // A reply with no data leaves all four display fields unchanged and leaves the
                // page.
                if (response.Data == null)
                {
                    await NavigationService.GoBackAsync();
                    return;
                }

                this.QrCode = response.Data.QrCode;
                this.PrimaryDescription = response.Data.PrimaryDescription;
                this.SecondaryDescription = response.Data.SecondaryDescription;
                this.TicketNumber = response.Data.TicketNumber;
            }
            catch (Exception)
            {
                await NavigationService.GoBackAsync();
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
