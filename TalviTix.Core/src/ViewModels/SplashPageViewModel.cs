/*
 * Runs the startup screen. It loads client settings using the configured client id, applies the
 * theme colors and stores the client in the shared ContextViewModel. It then looks for a saved
 * driver id. With an id it reloads the driver and moves to the tickets page; with none, or on an
 * unauthorized reply, it goes to sign-in. StatusMessage and Error report progress and failure to
 * the view, and Error also decides whether the driver step runs. RetryCommand repeats the whole
 * sequence from the settings load.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Core.ViewModels
{
    public class SplashPageViewModel : ViewModelBase
    {
        private readonly IFileService fileService;
        private readonly IResourcesService resourcesService;
        private readonly IDialogService dialogService;
        private readonly IClientSettingsService clientSettingsService;
        private readonly IEventAggregator eventAggregator;
        private readonly IDriverRepository driverRepository;
        /// <summary>
        /// Shared context object: the settings step assigns its Client and the driver step assigns
        /// its Driver.
        /// </summary>
        private readonly ContextViewModel contextViewModel;
        private readonly IMetricsService metricsService;
        private readonly IClientRepository clientRepository;
        public SplashPageViewModel(INavigationService navigationService, IFileService fileService, IResourcesService resourcesService, IDialogService dialogService, IClientSettingsService clientSettingsService, IEventAggregator eventAggregator, IDriverRepository driverRepository, ContextViewModel contextViewModel, IMetricsService metricsService, IClientRepository clientRepository)
               : base(navigationService)
        {
            this.fileService = fileService;
            this.resourcesService = resourcesService;
            this.dialogService = dialogService;
            this.clientSettingsService = clientSettingsService;
            this.eventAggregator = eventAggregator;
            this.driverRepository = driverRepository;
            this.contextViewModel = contextViewModel;
            this.metricsService = metricsService;
            this.clientRepository = clientRepository;
        }
        /// <summary>
        /// Set only when the settings request succeeds, so a failed retry leaves the earlier value
        /// in place.
        /// </summary>
        private Setting setting;
        public Setting Setting
        {
            get { return setting; }
            set
            {
                if (Equals(setting, value)) return;

                setting = value;
                OnPropertyChanged();
            }
        }
        private string statusMessage;
        public string StatusMessage
        {
            get { return statusMessage; }
            set
            {
                // The ordinal comparison means a message that differs only in letter case still
                // raises PropertyChanged.
                if (string.Equals(statusMessage, value, StringComparison.Ordinal)) return;
                statusMessage = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Each step clears this flag before it starts, and only a thrown exception sets it to
        /// true. The finally block in LoadSettings reads it, so it controls the flow as well as the
        /// view.
        /// </summary>
        private bool error;
        public bool Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;

                error = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The framework cannot await an async void override, so Initialize returns before loading
        /// finishes. The view follows the load only through StatusMessage and Error.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            await LoadSettings();
        }
        /// <summary>
        /// A stored "DriverId" file counts as a signed-in driver; without it the user is sent
        /// straight to sign-in.
        /// </summary>
        private async Task CheckUser()
        {
            if (await fileService.FileExists("DriverId"))
            {
                var driverId = await fileService.LoadFile<string>("DriverId");

                await GetDriverInfo(driverId);
            }
            else
            {
                // In Prism, an absolute URI resets the navigation stack, so the splash page cannot
                // be reached with Back.
                await NavigationService.NavigateAsync("http://app.example/SignInPage");
            }
        }
        /// <summary>
        /// Has four outcomes. Success fills the context and navigates on. A 401 reply sends the
        /// user to sign-in. Any other status shows a dialog and leaves the user on this page with
        /// Error false. An exception shows the unknown-error message and sets Error.
        /// </summary>
        private async Task GetDriverInfo(string driverId)
        {
            try
            {
                Error = false;
                StatusMessage = "Loading driver information...";
                var response = await driverRepository.GetDriverInfo(driverId);
                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // Set the context driver                  
                    contextViewModel.Driver = ViewModelHelper.SetDriverInfo(response.Data);
                    // Saves the id returned by the server rather than the one read from the file.
                    await fileService.SaveFile<string>("DriverId", response.Data.Id);
                    // Builds the master page, the custom navigation page and the tickets page as a
                    // new root stack.
                    await NavigationService.NavigateAsync("http://app.example/MasterPage/CustomNavigationPage/TicketsPage");

                }
                else
                {
                    if (response.HttpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        await NavigationService.NavigateAsync("http://app.example/SignInPage");
                    }
                    else
                    {
                        // Error stays false on this path, so the screen shows no error state
                        // beyond the dialog.
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                    }
                }
            }
            catch (Exception ex)
            {
                StatusMessage = resourcesService.GetResource("UnknownErrorMessage");
                Error = true;
                metricsService.TrackException(ex);
            }
        }
        private async Task LoadSettings()
        {
            try
            {
                // The inner catch records the failure on screen, where it stays for a retry: the
                // finally block then skips the driver check.
                try
                {
                    Error = false;
                    StatusMessage = "Loading client preferences...";
                    // The client id comes from app resources, not from the user or a saved file.
                    var response = await clientRepository.GetSettings(resourcesService.GetSetting("ClientId"));
                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        Setting = response.Data;
                        // Assumes Setting.Theme is not null. If it is null, the exception is
                        // caught below and sets Error, so the driver check is skipped.
                        clientSettingsService.SetSettingColor("PrimaryColor", Setting.Theme.PrimaryColor);
                        clientSettingsService.SetSettingColor("SecondaryColor", Setting.Theme.SecondaryColor);
                        clientSettingsService.SetSettingColor("LinkColor", Setting.Theme.LinkColor);
                        clientSettingsService.SetSettingColor("SuccessColor", Setting.Theme.SuccessColor);
                        clientSettingsService.SetSettingColor("WarningColor", Setting.Theme.WarningColor);
                        clientSettingsService.SetSettingColor("DarkColor", Setting.Theme.DarkColor);
                        clientSettingsService.SetSettingColor("AccentColor", Setting.Theme.AccentColor);
                        clientSettingsService.SetSettingColor("BorderColor", Setting.Theme.BorderColor);
                        // Runs after the colors are applied, so an exception in any color call
                        // leaves the context client unset.
                        SetClient(Setting.Client);
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                    }
                }
                catch (Exception ex)
                {
                    metricsService.TrackException(ex);
                    StatusMessage = resourcesService.GetResource("UnknownErrorMessage");
                    Error = true;
                }
            }
            finally
            {
                // Runs in finally, so the driver check happens whether the settings load
                // succeeded or returned an error status, but not after it threw. A retry repeats
                // both steps.
                if (!Error)
                    await CheckUser();
            }
        }
        /// <summary>
        /// ViewModelHelper converts the settings client into the model kept on the shared context.
        /// </summary>
        private void SetClient(Client client)
        {
            contextViewModel.Client = ViewModelHelper.SetClientSettings(client);
        }

        /// <summary>
        /// Each read of this property builds a new command with no can-execute condition, so the
        /// command can run while a load is still in progress.
        /// </summary>
        public DelegateCommand RetryCommand
        {
            get { return new DelegateCommand(Retry); }
        }
        /// <summary>
        /// Reruns the settings load, and through its finally block the driver check, exactly as
        /// Initialize does.
        /// </summary>
        private async void Retry()
        {
            await LoadSettings();
        }
    }
}
