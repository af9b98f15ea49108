/*
 * Drives the driver's ticket list page. It loads tickets a page at a time from the tickets
 * repository, applies the type and status filters returned by the filter page, and exposes the
 * results with flags for loading, emptiness and whether more pages exist. Ticket and attachment
 * view models publish edit, view, select and open-attachment events, which this page handles only
 * between OnNavigatedTo and OnNavigatedFrom. The navigation hooks and GetTickets share
 * currentPage, pageCount and the two filter strings, and every reload, refresh and load-more goes
 * through GetTickets.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using TalviTix.Core.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace TalviTix.Core.ViewModels
{
    public class TicketsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Attachments of the selected ticket, shown in the attachments popup. The list is replaced
        /// wholesale rather than edited, so the setter's reference check raises a notification each
        /// time.
        /// </summary>
        private List<AttachmentViewModel> attachments;
        public List<AttachmentViewModel> Attachments
        {
            get => attachments;
            set
            {
                if (Equals(attachments, value))
                    return;

                attachments = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Page numbers start at 1; 0 means nothing has been requested yet, and GetTickets turns
        /// that into page 1.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// Total pages reported by the last response that had a pager. It stays 0 until then, which
        /// keeps load-more hidden.
        /// </summary>
        private int pageCount = 0;
        /// <summary>
        /// Filter values come as strings from the filter page's navigation parameters and are
        /// passed unchanged to the repository; they are null until that page first returns them.
        /// </summary>
        private string filteredTypes;
        private string filteredStatus;
        private ObservableCollection<TicketViewModel> tickets;
        public ObservableCollection<TicketViewModel> Tickets
        {
            get => tickets;
            set
            {
                if (Equals(tickets, value))
                    return;

                tickets = value;
                OnPropertyChanged();
            }
        }

        private string ticketCode;
        public string TicketCode
        {
            get => ticketCode;
            set
            {
                if (string.Equals(ticketCode, value, StringComparison.Ordinal))
                    return;

                ticketCode = value;
                OnPropertyChanged();
            }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                    return;

                isLoading = value;
                OnPropertyChanged();
            }
        }

        private bool areTicketsAvailable;
        public bool AreTicketsAvailable
        {
            get => areTicketsAvailable;
            set
            {
                if (areTicketsAvailable == value)
                    return;

                areTicketsAvailable = value;
                OnPropertyChanged();
            }
        }

        private bool isLoadingMoreAvailable;
        public bool IsLoadingMoreAvailable
        {
            get => isLoadingMoreAvailable;
            set
            {
                if (isLoadingMoreAvailable == value)
                    return;

                isLoadingMoreAvailable = value;
                OnPropertyChanged();
            }
        }

        private bool isAttachmentsPopUpVisible;
        public bool IsAttachmentsPopUpVisible
        {
            get => isAttachmentsPopUpVisible;
            set
            {
                if (isAttachmentsPopUpVisible == value)
                    return;

                isAttachmentsPopUpVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read builds a new command. This one is the refresh path, so it shows IsLoading
        /// instead of the progress dialog and restarts at page 1.
        /// </summary>
        public DelegateCommand LoadTicketsCommand => new DelegateCommand(async () => await GetTickets(false, true));
        /// <summary>
        /// Publishes NavigateEvent with the StepsPage route and no ticket id, unlike EditTicket and
        /// ViewTicket, which pass one.
        /// </summary>
        public DelegateCommand GoTicketPageCommand => new DelegateCommand(GoTicketPage);

        private readonly IHttpClientService httpClientService;
        private readonly INetworkService networkService;
        private readonly ITicketsRepository ticketsRepository;
        private readonly IFileService fileService;
        private readonly ISecureStorageService secureStorageService;
        private readonly IResourcesService resourcesService;
        private readonly IMetricsService metricsService;
        private readonly IEventAggregator eventAggregator;
        private readonly IDialogService dialogService;
        private readonly IDeviceService deviceService;
        private readonly ContextViewModel contextViewModel;

        public TicketsPageViewModel(
            INavigationService navigationService,
            IHttpClientService httpClientService,
            INetworkService networkService,
            ITicketsRepository ticketsRepository,
            IFileService fileService,
            ISecureStorageService secureStorageService,
            IResourcesService resourcesService,
            IMetricsService metricsService,
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            IDeviceService deviceService,
            ContextViewModel contextViewModel)
            : base(navigationService)
        {
            this.httpClientService = httpClientService;
            this.networkService = networkService;
            this.ticketsRepository = ticketsRepository;
            this.fileService = fileService;
            this.secureStorageService = secureStorageService;
            this.resourcesService = resourcesService;
            this.metricsService = metricsService;
            this.eventAggregator = eventAggregator;
            this.contextViewModel = contextViewModel;
            this.dialogService = dialogService;
            this.deviceService = deviceService;

            Title = "Tickets Page";
            // Starts with an empty collection so that the view has a non-null list before the
            // first load.
            Tickets = new ObservableCollection<TicketViewModel>();
        }

        public DelegateCommand OpenFilterPopUpCommand => new DelegateCommand(OpenFilterPopUp);
        private async void OpenFilterPopUp()
        {
            // Opens the filter page modally inside a popup navigation page, sending no parameters.
            await NavigationService.NavigateAsync("PopupNavigationPage/FilterTicketsPage", null, useModalNavigation: true);
        }

        public DelegateCommand LoadMoreTicketsCommand => new DelegateCommand(LoadMoreTickets);
        private async void LoadMoreTickets()
        {
            // GetTickets catches its own exceptions, so an awaited failure does not throw out of
            // this async void handler.
            await GetTickets(true);
        }

        public DelegateCommand CloseAttachmentsPopUpCommand => new DelegateCommand(CloseAttachmentsPopUp);

        private void CloseAttachmentsPopUp()
        {
            IsAttachmentsPopUpVisible = false;
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Each Subscribe here is paired with an Unsubscribe in OnNavigatedFrom, so the
            // handlers run only while this page is the current one.
            eventAggregator.GetEvent<EditTicketEvent>().Subscribe(EditTicket);
            eventAggregator.GetEvent<ViewTicketEvent>().Subscribe(ViewTicket);
            eventAggregator.GetEvent<OpenAttachmentEvent>().Subscribe(OpenAttachment);
            eventAggregator.GetEvent<SelectTicketEvent>().Subscribe(SelectTicket);

            // Filters come back from the filter page, which returns here with GoBackAsync; a
            // return without them keeps the previous filters and only resets the attachments list.
            if (parameters.ContainsKey("FilteredStatus") || parameters.ContainsKey("FilteredTypes"))
            {
                if (parameters.ContainsKey("FilteredStatus"))
                {
                    currentPage = 1;
                    filteredStatus = parameters["FilteredStatus"].ToString();
                }

                if (parameters.ContainsKey("FilteredTypes"))
                {
                    currentPage = 1;
                    filteredTypes = parameters["FilteredTypes"].ToString();
                }
            }
            else
            {
                // Clears any attachments left from a ticket selected on an earlier visit.
                Attachments = new List<AttachmentViewModel>();
            }

            // Runs with default arguments, so the list restarts at page 1 with whichever filters
            // are stored, whether new or kept.
            await GetTickets();

            // The lowercase ticketId key is the one OpenQrCode sends, distinct from the TicketId
            // key used for StepsPage. The QR page opens only after the list load finishes.
            if (parameters["ticketId"] != null)
            {
                OpenQrCode(parameters["ticketId"].ToString());
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            eventAggregator.GetEvent<EditTicketEvent>().Unsubscribe(EditTicket);
            eventAggregator.GetEvent<ViewTicketEvent>().Unsubscribe(ViewTicket);
            eventAggregator.GetEvent<OpenAttachmentEvent>().Unsubscribe(OpenAttachment);
            eventAggregator.GetEvent<SelectTicketEvent>().Unsubscribe(SelectTicket);
        }

        /// <summary>
        /// A selected ticket that has attachments shows them in the attachments popup.
        /// </summary>
        private void SelectTicket(TicketViewModel ticket)
        {
            if (string.IsNullOrEmpty(ticket.Attachments))
                return;

            // The ticket stores its attachments as a JSON string. Each deserialized Attachment
            // becomes a view model holding the event aggregator, so its open command publishes
            // back to OpenAttachment here.
            Attachments = ViewModelHelper.SetAttachments(JsonConvert.DeserializeObject<List<Attachment>>(ticket.Attachments), eventAggregator);
            IsAttachmentsPopUpVisible = true;
        }

        private async void EditTicket(TicketViewModel ticket)
        {
            // Edit and view open the same StepsPage; only the IsReadOnly flag in ViewTicket tells
            // them apart.
            var navigationParams = new NavigationParameters { { "TicketId", ticket.Id } };

            await NavigationService.NavigateAsync("StepsPage", navigationParams);
        }

        private async void ViewTicket(TicketViewModel ticket)
        {
            var navigationParams = new NavigationParameters
            {
                {"TicketId", ticket.Id },
                {"IsReadOnly", true }
            };

            await NavigationService.NavigateAsync("StepsPage", navigationParams);
        }

        private void OpenAttachment(AttachmentViewModel attachment)
        {
            // Encodes characters such as spaces in the URL before it is parsed. Uri(string) needs
            // an absolute URI and throws otherwise, and nothing in this method catches that
            // exception.
            var attachmentUrl = HttpUtility.UrlPathEncode(attachment.Url);
            deviceService.OpenUri(new Uri(attachmentUrl));
        }

        private void GoTicketPage()
        {
            eventAggregator.GetEvent<NavigateEvent>().Publish("StepsPage");
        }

        /// <summary>
        /// Refresh shows the pull indicator and restarts at page 1, load-more moves to the next
        /// page, and a plain call restarts at page 1 too, as it replaces the whole list. Errors are
        /// swallowed and the list is left as it was; a failed load-more keeps its page for the
        /// next try.
        /// </summary>
        public async Task GetTickets(bool isLoadingMore = false, bool isRefreshing = false)
        {
            try
            {
                // Refresh uses the IsLoading flag, while other calls use the progress dialog; the
                // finally block clears whichever of the two this call turned on.
                if (isRefreshing)
                {
                    IsLoading = true;
                }
                else
                {
                    dialogService.ShowProgress("Loading, please wait...");
                }

                // Example: with currentPage 2, a load-more asks for page 3, while a plain reload
                // or a refresh asks for page 1 again.
                if (isLoadingMore || currentPage == 0)
                {
                    currentPage++;
                }

                if (!isLoadingMore)
                {
                    currentPage = 1;
                }

                // Driver must already be set on the shared context; a null Driver throws here, and
                // the catch below swallows the exception.
                var response = await ticketsRepository.GetDriverTickets(contextViewModel.Driver.DriverId, resourcesService.GetSetting("ClientId"), currentPage, filteredTypes, filteredStatus);

                if (response.Data == null)
                {
                    // Undoing the increment keeps currentPage on the last page that actually
                    // loaded, so the next load-more asks for the same page again.
                    if (isLoadingMore) currentPage--;
                    return;
                }

                if (response.Data.Body != null)
                {
                    // The server's page index replaces the local counter, and pageCount keeps its
                    // previous value when the response has no pager.
                    if (response.Data.Pager != null)
                        currentPage = response.Data.Pager.PageIndex;

                    if (response.Data.Pager != null)
                        pageCount = response.Data.Pager.PageCount;

                    // Example: PageIndex 2 with PageCount 5 leaves load-more available, while
                    // PageIndex 5 of 5 hides it. So does having no pager yet, since pageCount is
                    // then 0.
                    if (currentPage < pageCount)
                    {
                        IsLoadingMoreAvailable = true;
                    }
                    else
                    {
                        IsLoadingMoreAvailable = false;
                    }

                    if (isLoadingMore)
                    {
                        // Load-more appends to the existing ObservableCollection, raising one
                        // change per added ticket. It returns before AreTicketsAvailable is set,
                        // so that flag only changes on full reloads.
                        foreach (var ticket in ViewModelHelper.TicketToTicketViewModel(response, this, eventAggregator))
                        {
                            Tickets.Add(ticket);
                        }
                        return;
                    }

                    // A full reload replaces the collection, so bindings see a Tickets
                    // PropertyChanged rather than item changes. The page view model itself is
                    // passed along to each ticket.
                    Tickets = ViewModelHelper.TicketToTicketViewModel(response, this, eventAggregator);

                    if (Tickets != null && Tickets.Any())
                    {
                        AreTicketsAvailable = true;
                    }
                    else
                    {
                        AreTicketsAvailable = false;
                    }
                }
            }
            catch (Exception)
            {
                // Same undo as for a null response, so a failed load-more can be retried for the
                // same page.
                if (isLoadingMore) currentPage--;
                return;
            }
            finally
            {

                if (isRefreshing)
                {
                    IsLoading = false;
                }
                else
                {
                    dialogService.HideProgress();
                }
            }
        }

        /// <summary>
        /// Deletes only after the user confirms, then reloads the list on success. Error
        /// responses go through MessageHelper, while exceptions show a generic alert and are
        /// tracked.
        /// </summary>
        public async void DeleteTicket(string ticketNumber)
        {
            try
            {
                // The prompt shows the ticket number; a false result (CANCEL) skips the delete
                // entirely.
                var result = await dialogService.DisplayAlertAsync("Delete Ticket confirmation", "Are you sure you want to delete the ticket #" + ticketNumber + " ?", "CONFIRM", "CANCEL");

                if (result)
                {
                    dialogService.ShowProgress("Loading, please wait...");
                    var response = await ticketsRepository.DeleteTicket(ticketNumber);

                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        // A successful delete reloads from page 1 with the current filters;
                        // GetTickets shows and hides its own progress dialog as well.
                        await GetTickets();
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                    }
                }
            }
            catch (Exception e)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"), resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(e);
            }
            finally
            {
                // Runs on every path, including a cancelled confirmation where no progress dialog
                // was shown.
                dialogService.HideProgress();
            }
        }

        private async void ExpiredToken(bool hasExpired)
        {
            try
            {
                resourcesService.AddOrUpdateValue("ExpirationTime", DateTime.MinValue);
                secureStorageService.Remove("Token");
                await fileService.DeleteFile("DriverId");
                await NavigationService.NavigateAsync("http://app.example/SignInPage");
            }
            catch (Exception ex)
            {
                metricsService.TrackException(ex);
            }
        }

        /// <summary>
        /// This method is async void, so OnNavigatedTo does not wait for this navigation; the
        /// ticketId parameter key matches the one OnNavigatedTo checks.
        /// </summary>
        internal async void OpenQrCode(string ticketId)
        {
            var navigationParams = new NavigationParameters
                     {
                         {"ticketId", ticketId}
                     };

            await NavigationService.NavigateAsync("TicketQrPage", navigationParams);
        }
    }
}
