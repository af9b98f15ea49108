/*
 * Backs the side menu of a master-detail layout. Each menu command first closes the menu by
 * clearing IsPresented, then publishes a NavigateEvent that CustomNavigationPageViewModel carries
 * out. Profile and Tickets publish absolute paths that rebuild the stack from the master page
 * down, while Steps publishes a bare page name that is navigated to from the current navigation
 * stack. Logout clears the stored session data and navigates with an absolute path to the sign-in
 * page, which in Prism replaces the whole navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TalviTix.Core.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace TalviTix.Core.ViewModels
{
    public class MasterPageViewModel : ViewModelBase
    {
        readonly IDialogService dialogService;
        readonly ISecureStorageService secureStorageService;
        readonly IFileService fileService;
        readonly IResourcesService resourcesService;
        readonly IMetricsService metricsService;

        readonly IEventAggregator eventAggregator;
        readonly INetworkService networkService;

        bool isPresented;
        /// <summary>
        /// Bound to whether the menu is shown. Setting it to false hides the menu before the
        /// navigation starts.
        /// </summary>
        public bool IsPresented
        {
            get => isPresented;
            set
            {
                if (isPresented == value)
                {
                    return;
                }

                isPresented = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only, so it keeps the shared context instance it was given.
        /// </summary>
        public ContextViewModel Context { get; }

        public MasterPageViewModel(INavigationService navigationService,
                                   IDialogService dialogService,
                                   ISecureStorageService secureStorageService,
                                   IFileService fileService,
                                   IResourcesService resourcesService,
                                   IMetricsService metricsService,
                                   IEventAggregator eventAggregator,
                                   INetworkService networkService,
                                   ContextViewModel contextViewModel) : base(navigationService)
        {
            this.dialogService = dialogService;
            this.secureStorageService = secureStorageService;
            this.fileService = fileService;
            this.resourcesService = resourcesService;
            this.metricsService = metricsService;

            this.eventAggregator = eventAggregator;
            this.networkService = networkService;

            Context = contextViewModel;
        }

        public DelegateCommand StepsCommand => new DelegateCommand(Steps);

        void Steps()
        {
            IsPresented = false;
            // A bare page name, so the subscriber navigates relative to its current stack instead
            // of rebuilding it.
            eventAggregator.GetEvent<NavigateEvent>().Publish("StepsPage");
        }

        public DelegateCommand ProfileCommand => new DelegateCommand(Profile);

        void Profile()
        {
            IsPresented = false;
            eventAggregator.GetEvent<NavigateEvent>().Publish("http://navigation.example/MasterPage/CustomNavigationPage/ProfilePage");
        }

        public DelegateCommand TicketsCommand => new DelegateCommand(Tickets);

        void Tickets()
        {
            IsPresented = false;
            eventAggregator.GetEvent<NavigateEvent>().Publish("http://navigation.example/MasterPage/CustomNavigationPage/TicketsPage");
        }

        public DelegateCommand LogoutCommand => new DelegateCommand(Logout);

        async void Logout()
        {
            try
            {
                // The expiration time is overwritten with DateTime.MinValue rather than removed.
                resourcesService.AddOrUpdateValue("ExpirationTime", DateTime.MinValue);
                secureStorageService.Remove("DriverToken");

                // The driver token and the driver id file are cleared before navigation. If any of
                // these steps throws, the sign-in page is not shown and the generic alert appears
                // instead.
                await fileService.DeleteFile("DriverId", null);

                await NavigationService.NavigateAsync("http://navigation.example/SignInPage");
            }
            catch (System.Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      resourcesService.GetResource("UnknownErrorMessage"),
                                                      "OK").ConfigureAwait(true);
                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }
        }
    }
}
