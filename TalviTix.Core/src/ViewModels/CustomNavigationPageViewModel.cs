/*
 * Hosts a navigation service that carries out page changes published on NavigateEvent, such as the
 * master menu's commands. The subscription token lives on the shared ContextViewModel, so only the
 * most recently created instance stays subscribed.
 */
using System;
using TalviTix.Core.Events;
using TalviTix.Core.ViewModels.Domain;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;

namespace TalviTix.Core.ViewModels
{
    public class CustomNavigationPageViewModel : BindableBase
    {
        readonly IEventAggregator eventAggregator;
        readonly ContextViewModel contextViewModel;

        INavigationService navigationService;
        public INavigationService NavigationService
        {
            get => navigationService;
            set
            {
                if (Equals(navigationService, value))
                {
                    return;
                }

                navigationService = value;
                OnPropertyChanged();
            }
        }

        public CustomNavigationPageViewModel(INavigationService navigationService,
                                             IEventAggregator eventAggregator,
                                             ContextViewModel contextViewModel)
        {
            this.eventAggregator = eventAggregator;
            this.contextViewModel = contextViewModel;
            // The page's own service until a shown page hands over its own.
            NavigationService = navigationService;

            // Removes whatever subscription an earlier instance stored before adding this one.
            // Without this step, every recreated page would navigate once for each published
            // event.
            eventAggregator.GetEvent<NavigateEvent>().Unsubscribe(contextViewModel.CustomNavigationNavigateToken);
            contextViewModel.CustomNavigationNavigateToken = eventAggregator.GetEvent<NavigateEvent>().Subscribe(Navigate);
        }

        async void Navigate(string pageName)
        {
            // Reads the property at call time, so a service handed over after construction is the
            // one that navigates.
            await NavigationService.NavigateAsync(pageName);
        }
    }
}
