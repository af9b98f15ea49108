/*
 * Loads the country calling codes when the page is initialized, showing a progress indicator
 * during the load, and turns them into view models. The loaded list is kept whole and regrouped by
 * the first letter of each country name into CallingCodeGroups, which the view binds to. Each
 * change to SearchText filters that same list and regroups the result. While the page is shown it
 * listens for SelectCallingCodeEvent, and a selection closes the modal page and returns the chosen
 * code to the page below. The close command goes back the same way but passes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TalviTix.Core.Events;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;

namespace TalviTix.Core.ViewModels
{
    public class CallingCodesPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Master list of every loaded code. Searches always filter this list and never the groups.
        /// It starts empty and is replaced as a whole only after a successful load.
        /// </summary>
        List<CallingCodeViewModel> callingCodes = new List<CallingCodeViewModel>();
        readonly IResourcesService resourcesService;
        readonly IMetricsService metricsService;
        readonly IDialogService dialogService;
        readonly IEventAggregator eventAggregator;
        readonly ISettingsRepository settingsRepository;
        readonly IDriverRepository driverRepository;

        List<CallingCodeGroupViewModel> callingCodeGroups;

        public List<CallingCodeGroupViewModel> CallingCodeGroups
        {
            get => callingCodeGroups;
            set
            {
                // List does not override Equals, so this is a reference check. Because
                // GroupCallingCodes always builds a new list, every regroup raises the change.
                if (Equals(callingCodeGroups, value))
                {
                    return;
                }

                callingCodeGroups = value;
                OnPropertyChanged();
            }
        }

        string searchText;

        public string SearchText
        {
            get => searchText;
            set
            {
                // Setting the same text again skips the refilter. Any other change refilters at
                // once, on the caller's thread.
                if (string.Equals(searchText, value, StringComparison.Ordinal))
                {
                    return;
                }

                searchText = value;
                OnPropertyChanged();
                SearchCountry(searchText);
            }
        }


        public CallingCodesPageViewModel(INavigationService navigationService,
                           IResourcesService resourcesService,
                           IMetricsService metricsService,
                           IDialogService dialogService,
                           IEventAggregator eventAggregator,
                           ISettingsRepository settingsRepository,
                           IDriverRepository driverRepository) : base(navigationService)
        {

            this.resourcesService = resourcesService;
            this.metricsService = metricsService;
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;
            this.settingsRepository = settingsRepository;
            this.driverRepository = driverRepository;

        }

        public DelegateCommand CloseCallingCodesCommand => new DelegateCommand(CloseCallingCodes);

        async void CloseCallingCodes()
        {
            await NavigationService.GoBackAsync(useModalNavigation: true).ConfigureAwait(true);
        }

        void SearchCountry(string searchText)
        {

            // Null, empty or whitespace-only text restores the full grouped list rather than
            // matching nothing.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                GroupCallingCodes(callingCodes);
                return;
            }

            // Matching is a case-insensitive substring test on the country name, so "ger" finds
            // both "Algeria" and "Germany". Before the codes have loaded, or after the load failed,
            // the list is empty and so is the result.
            var result = callingCodes.Where(c => c.Name.ToLower().Contains(searchText.ToLower()));
            GroupCallingCodes(result.ToList());

        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // GetCountryCodes is async void, so Initialize returns before the codes arrive. Its
            // failures are handled inside it, and none reach the caller.
            GetCountryCodes();
        }

        async void GetCountryCodes()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                ResponseBase<List<CountryCode>> response = await settingsRepository.GetCountryCodes().ConfigureAwait(true);

                // On a failed status the master list and the groups keep their earlier contents,
                // which are empty on a first load.
                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // The event aggregator is handed to the helper along with the response data.
                    callingCodes = ViewModelHelper.SetCallingCodes(response.Data, eventAggregator);
                    GroupCallingCodes(callingCodes);
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example a network failure, gets the same generic alert and is
                // then reported to metrics. The finally block hides the progress indicator in
                // every outcome.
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

        void GroupCallingCodes(List<CallingCodeViewModel> callingCodes)
        {

            var groupCallingCodes = new List<CallingCodeGroupViewModel>();
            // Group keys are the first character of each name, compared case-sensitively. For
            // "Algeria", "Angola" and "Brazil" this gives key "A" with two countries and key "B"
            // with one. An empty name uses the default char as its key.
            foreach (var item in callingCodes.Select(c => c.Name.FirstOrDefault().ToString()).Distinct())
            {
                var gc = new CallingCodeGroupViewModel
                {
                    Name = item
                };
                // Each key rescans the whole list, so the countries in a group keep their source
                // order.
                var countries = callingCodes.Where(c => c.Name.FirstOrDefault().ToString() == item);
                gc.AddRange(countries);
                groupCallingCodes.Add(gc);
            }
            CallingCodeGroups = groupCallingCodes;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // The subscription lasts only while this page is current. OnNavigatedFrom removes the
            // same handler, so a page left behind does not react to later selections.
            eventAggregator.GetEvent<SelectCallingCodeEvent>().Subscribe(SelectCallingCode);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            eventAggregator.GetEvent<SelectCallingCodeEvent>().Unsubscribe(SelectCallingCode);
        }

        async void SelectCallingCode(CallingCodeViewModel callingCode)
        {
            var navigationParameters = new NavigationParameters
            {
                { "SelectedCallingCode", callingCode }
            };

            // The previous page receives the chosen code under the key "SelectedCallingCode".
            await NavigationService.GoBackAsync(navigationParameters, useModalNavigation: true).ConfigureAwait(true);
        }
    }
}
