/*
 * Bundles shared services and session state that view models receive by injection. The dialog,
 * resources, network and navigation services are public readonly fields; alongside them sit the
 * current driver and client, two event subscription tokens and the ticket filter state.
 * TicketsPageViewModel reads Driver.DriverId from this context for every ticket request, so Driver
 * has to be assigned before tickets load. Each property setter skips a value that Equals reports
 * as the same, so reassigning an identical reference raises no PropertyChanged.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services.Dialogs;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Services;
using System.Collections.Generic;

namespace TalviTix.Core.ViewModels.Domain
{
    public class ContextViewModel : BindableBase
    {
        /// <summary>
        /// These are fields rather than properties: they are fixed at construction and readable by
        /// any holder of this context.
        /// </summary>
        public readonly IDialogService DialogService;
        public readonly ResourcesService ResourcesService;
        public readonly INetworkService NetworkService;
        public readonly INavigationService NavigationService;

        public ContextViewModel(IDialogService dialogService, ResourcesService resourcesService, INetworkService networkService, INavigationService navigationService)
        {
            DialogService = dialogService;
            ResourcesService = resourcesService;
            NetworkService = networkService;
            NavigationService = navigationService;
        }

        private DriverViewModel driver;

        public DriverViewModel Driver
        {
            get => driver;
            set
            {
                if (Equals(driver, value))
                    return;

                driver = value;
                OnPropertyChanged();
            }
        }

        private ClientViewModel client;
        public ClientViewModel Client
        {
            get => client;
            set
            {
                if (Equals(client, value))
                    return;

                client = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stores a Prism SubscriptionToken; assigning it here does not subscribe or unsubscribe
        /// anything by itself.
        /// </summary>
        private SubscriptionToken customNavigationNavigateToken;
        public SubscriptionToken CustomNavigationNavigateToken
        {
            get => customNavigationNavigateToken;
            set
            {
                if (Equals(customNavigationNavigateToken, value))
                    return;

                customNavigationNavigateToken = value;
                OnPropertyChanged();
            }
        }

        private SubscriptionToken checkTextServiceToken;
        public SubscriptionToken CheckTextServiceToken
        {
            get => checkTextServiceToken;
            set
            {
                if (Equals(checkTextServiceToken, value))
                    return;

                checkTextServiceToken = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created eagerly so that readers find a filter object before anything assigns one, unlike
        /// FilterTypes and FilterStatus, which stay null until set.
        /// </summary>
        private FilterTicketViewModel filterTicket = new FilterTicketViewModel();
        public FilterTicketViewModel FilterTicket
        {
            get => filterTicket;
            set
            {
                if (Equals(filterTicket, value))
                    return;

                filterTicket = value;
                OnPropertyChanged();
            }
        }

        private List<string> filterTypes;
        public List<string> FilterTypes
        {
            get => filterTypes;
            set
            {
                // For lists, Equals compares references, so adding or removing items in the
                // current list raises no notification; only assigning a different list does.
                if (Equals(filterTypes, value))
                    return;

                filterTypes = value;
                OnPropertyChanged();
            }
        }

        private List<string> filterStatus;
        public List<string> FilterStatus
        {
            get => filterStatus;
            set
            {
                if (Equals(filterStatus, value))
                    return;

                filterStatus = value;
                OnPropertyChanged();
            }
        }
    }
}
