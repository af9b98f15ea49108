/*
 * Drives the sign-in screen. SignInAsync checks that email and password are filled in and requests
 * a token from the security repository. It records the token's UTC expiry in the resources service
 * and the token itself in secure storage. GetDriverInfo then loads the driver, saves its id to a
 * file, places it in the shared ContextViewModel and moves to the tickets page. A rejected token
 * request shows a fixed alert, other error statuses go to MessageHelper, and exceptions raise a
 * generic alert plus metrics tracking. The sign-up and forgot-password commands push their pages
 * onto the navigation stack.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using TalviTix.Core.Helpers;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Infrastructure.Models;

namespace TalviTix.Core.ViewModels
{
    public class SignInPageViewModel : ViewModelBase
    {
        private readonly IDriverRepository driverRepository;
        private readonly IResourcesService resourcesService;
        private readonly IMetricsService metricsService;
        /// <summary>
        /// Shared with other view models. The constructor reads the client logo from it, and
        /// GetDriverInfo writes the loaded driver into it.
        /// </summary>
        private readonly ContextViewModel contextViewModel;
        private readonly IEventAggregator eventAggregator;
        private readonly IFileService fileService;
        private readonly ISecureStorageService secureStorageService;
        private readonly IDialogService dialogService;
        private readonly ISecurityRepository securityRepository;
        private string clientLogoUrl;
        private string userEmail;
        private string userPassword;
        private bool isPasswordVisible;

        public SignInPageViewModel(INavigationService navigationService,
                                   IDriverRepository driverRepository,
                                   ISecurityRepository securityRepository,
                                   IResourcesService resourcesService,
                                   IMetricsService metricsService,
                                   ContextViewModel contextViewModel,
                                   IEventAggregator eventAggregator,
                                   IFileService fileService,
                                   ISecureStorageService secureStorageService,
                                   IDialogService dialogService)
            : base(navigationService)
        {
            this.driverRepository = driverRepository;
            this.securityRepository = securityRepository;
            this.resourcesService = resourcesService;
            this.metricsService = metricsService;
            this.contextViewModel = contextViewModel;
            this.eventAggregator = eventAggregator;
            this.fileService = fileService;
            this.secureStorageService = secureStorageService;
            this.dialogService = dialogService;

            Title = "SignIn Page";
            // Copied once, so later changes to the context's client are not picked up.
            ClientLogoUrl = contextViewModel.Client.LogoUrl;
        }

        #region -- Public properties --

        public string ClientLogoUrl
        {
            get { return clientLogoUrl; }
            set
            {
                if (string.Equals(clientLogoUrl, value, StringComparison.Ordinal))
                    return;

                clientLogoUrl = value;
                OnPropertyChanged(nameof(ClientLogoUrl));
            }
        }
        public string UserEmail
        {
            get { return userEmail; }
            set
            {
                if (string.Equals(userEmail, value, StringComparison.Ordinal))
                    return;

                userEmail = value;
                OnPropertyChanged(nameof(UserEmail));
            }
        }
        public string UserPassword
        {
            get { return userPassword; }
            set
            {
                if (string.Equals(userPassword, value, StringComparison.Ordinal))
                    return;

                userPassword = value;
                OnPropertyChanged(nameof(UserPassword));
            }
        }

        public bool IsPasswordVisible
        {
            get { return isPasswordVisible; }
            set
            {
                if (isPasswordVisible == value)
                    return;

                isPasswordVisible = value;
                // Raised before the visibility change so bindings re-read the command property,
                // which creates a new DelegateCommand on each read.
                OnPropertyChanged(nameof(SwitchPasswordVisibilityCommand));
                OnPropertyChanged(nameof(IsPasswordVisible));
            }
        }

        #endregion -- Public properties --

        public DelegateCommand SwitchPasswordVisibilityCommand => new DelegateCommand(SwitchPasswordVisibility);

        private void SwitchPasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }

        public DelegateCommand SignInCommand => new DelegateCommand(SignInAsync);

        /// <summary>
        /// This is async void behind a command. The try/catch keeps exceptions from validation, the
        /// token request, storage or the driver lookup from escaping, and the finally closes the
        /// progress indicator on every path.
        /// </summary>
        private async void SignInAsync()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                // Validation alerts appear while the progress indicator is already showing,
                // because ShowProgress runs first.
                var resultvalidation = await Validate();
                if (resultvalidation)
                {
                    // Credentials are sent exactly as typed. Validate only rejects null or empty
                    // values, so whitespace-only input still reaches the server.
                    var response = await securityRepository.GetToken(UserEmail, UserPassword);
                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        // Expiry is stored in UTC, as RefreshToken compares it: Expires_in of 3600
                        // at 10:00 UTC gives 11:00 UTC. Changing the device clock shifts it.
                        resourcesService.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddSeconds(response.Data.Expires_in));
                        // Stores the whole token response under this key before GetDriverInfo is
                        // called.
                        await secureStorageService.SetAsync(response.Data, "DriverToken");
                        // GetDriverInfo catches its own exceptions and shows its own alert, so
                        // failures there never reach the catch below.
                        await GetDriverInfo(response.Data.DriverId);
                    }
                    else
                    {
                        // Any non-success token response is reported as wrong credentials,
                        // whatever its status code.
                        await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                              "Email or Password Incorrect",
                                                              "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      resourcesService.GetResource("UnknownErrorMessage"),
                                                      "OK");

                metricsService.TrackException(ex);
            }
            finally
            {
                dialogService.HideProgress();
            }
        }

        public DelegateCommand SignUpCommand => new DelegateCommand(SignUp);

        private void SignUp()
        {
            // Not awaited. Relative navigation pushes the page, so going back returns here.
            NavigationService.NavigateAsync("SignUpPage");
        }

        public DelegateCommand ForgotPasswordCommand => new DelegateCommand(ForgotPassword);

        private void ForgotPassword()
        {
            NavigationService.NavigateAsync("RecoverPasswordPage");
        }

        /// <summary>
        /// Shows progress again even though SignInAsync already did. Its finally hides the
        /// indicator, and then SignInAsync's own finally calls HideProgress a second time.
        /// </summary>
        private async Task GetDriverInfo(string driverId)
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");
                var response = await driverRepository.GetDriverInfo(driverId);
                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // The id is saved before navigation, so it is already on file when the tickets
                    // page opens.
                    await fileService.SaveFile("DriverId", response.Data.Id);
                    contextViewModel.Driver = ViewModelHelper.SetDriverInfo(response.Data);
					// An absolute URI makes Prism replace the navigation stack, so going back from
					// the tickets page does not return to sign-in.
					await NavigationService.NavigateAsync("http://valvovia.example/MasterPage/CustomNavigationPage/TicketsPage");
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                }
            }
			catch (Exception ex)
			{
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      resourcesService.GetResource("UnknownErrorMessage"),
                                                      "OK");
                metricsService.TrackException(ex);
			}
            finally
            {
                dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own alert. If both
        /// fields are empty, only the email message appears, and the missing password is reported
        /// on the next attempt.
        /// </summary>
        private async Task<bool> Validate()
        {
            if (string.IsNullOrEmpty(UserEmail))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Please enter your email",
                                                      "OK");
                return false;
            }

            if (string.IsNullOrEmpty(UserPassword))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Please enter your password",
                                                      "OK");
                return false;
            }

            return true;
        }
    }
}
