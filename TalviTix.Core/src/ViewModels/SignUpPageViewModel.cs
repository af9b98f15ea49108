/*
 * Drives driver registration. On first navigation it loads country calling codes and preselects
 * the US entry, falling back to a built-in US code when the server returns an error status. SignUp
 * validates the form field by field, copies the chosen country code into Driver and creates the
 * account for the configured client id. On success it signs in with the same email and password,
 * stores the token and its UTC expiry, loads driver details into the shared ContextViewModel and
 * opens the profile page. After the account exists, failures redirect to the sign-in page. A
 * calling-code popup returns its choice through OnNavigatedTo.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using TalviTix.Core.Helpers;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;

namespace TalviTix.Core.ViewModels
{
    public class SignUpPageViewModel : ViewModelBase
    {
        private readonly IResourcesService resourcesService;
        private readonly IMetricsService metricsService;
        private readonly IDialogService dialogService;
        private readonly IEventAggregator eventAggregator;
        private readonly ISecurityRepository securityRepository;
        private readonly IFileService fileService;
        private readonly ISecureStorageService secureStorageService;
        private readonly ISettingsRepository settingsRepository;
        private readonly IDriverRepository driverRepository;
        private readonly ContextViewModel contextViewModel;
        private string clientLogoUrl;
        private string confirmPassword;
        /// <summary>
        /// The bound form model. Its fields are what Validate checks and what GetDriverRequest
        /// turns into the create request.
        /// </summary>
        private DriverViewModel driver;
        private bool isPasswordVisible;
        private bool isConfirmPasswordVisible;
        /// <summary>
        /// Null until GetCountryCodes or the popup sets it. Validate rejects the form while it is
        /// null, which guards the Code read in SignUp.
        /// </summary>
        private CallingCodeViewModel selectedCallingCode;

        public SignUpPageViewModel(INavigationService navigationService,
                                   IResourcesService resourcesService,
                                   IMetricsService metricsService,
                                   IDialogService dialogService,
                                   IEventAggregator eventAggregator,
                                   ISecurityRepository securityRepository,
                                   ContextViewModel contextViewModel,
                                   IFileService fileService,
                                   ISecureStorageService secureStorageService,
                                   ISettingsRepository settingsRepository,
                                   IDriverRepository driverRepository)
            : base(navigationService)
        {
            Title = "SignUp Page";

            this.resourcesService = resourcesService;
            this.metricsService = metricsService;
            this.dialogService = dialogService;
            this.eventAggregator = eventAggregator;
            this.securityRepository = securityRepository;
            this.fileService = fileService;
            this.secureStorageService = secureStorageService;
            this.settingsRepository = settingsRepository;
            this.driverRepository = driverRepository;

            this.contextViewModel = contextViewModel;

            // Created up front so bindings and Validate always have an object to read.
            Driver = new DriverViewModel();

            // Copied once from the shared context, so later changes there are not seen.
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

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                if (string.Equals(confirmPassword, value, StringComparison.Ordinal))
                    return;

                confirmPassword = value;
                OnPropertyChanged(nameof(ConfirmPassword));
            }
        }

        public DriverViewModel Driver
        {
            get { return driver; }
            set
            {
                // Uses the static Equals, so a null on either side is handled before any instance
                // comparison runs.
                if (Equals(driver, value))
                    return;

                driver = value;
                OnPropertyChanged(nameof(Driver));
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
                // Raised so bindings re-read the command property, which builds a new
                // DelegateCommand on each access.
                OnPropertyChanged(nameof(SwitchPasswordVisibilityCommand));
                OnPropertyChanged(nameof(IsPasswordVisible));
            }
        }

        public bool IsConfirmPasswordVisible
        {
            get { return isConfirmPasswordVisible; }
            set
            {
                if (isConfirmPasswordVisible == value)
                    return;

                isConfirmPasswordVisible = value;
                // Same pattern as IsPasswordVisible, applied to the confirmation field and its own
                // command.
                OnPropertyChanged(nameof(SwitchConfirmPasswordVisibilityCommand));
                OnPropertyChanged(nameof(IsConfirmPasswordVisible));
            }
        }

        public CallingCodeViewModel SelectedCallingCode
        {
            get { return selectedCallingCode; }
            set
            {
                if (Equals(selectedCallingCode, value))
                    return;

                selectedCallingCode = value;
                OnPropertyChanged(nameof(SelectedCallingCode));
            }
        }

        #endregion -- Public properties --

        /// <summary>
        /// Each command property here returns a new instance on every read.
        /// </summary>
        public DelegateCommand GoBackCommand => new DelegateCommand(GoBack);

        public DelegateCommand SwitchPasswordVisibilityCommand => new DelegateCommand(SwitchPasswordVisibility);

        private void SwitchPasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }

        public DelegateCommand SwitchConfirmPasswordVisibilityCommand => new DelegateCommand(SwitchConfirmPasswordVisibility);

        private void SwitchConfirmPasswordVisibility()
        {
            IsConfirmPasswordVisible = !IsConfirmPasswordVisible;
        }

        public DelegateCommand SignUpCommand => new DelegateCommand(SignUp);

        /// <summary>
        /// This is async void. The try/catch covers validation, the create request and the whole
        /// follow-up sign-in, and the finally hides the progress indicator only after SignInAsync,
        /// including its navigation, has finished.
        /// </summary>
        private async void SignUp()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var resultvalidation = await Validate();
                if (resultvalidation)
                {
                    // Validate has already returned false for a null SelectedCallingCode, so Code
                    // is read from a set value here.
                    Driver.CountryCode = SelectedCallingCode.Code;

                    // Maps Driver, which now carries the country code, into the request model sent
                    // to the repository.
                    var driverRequest = ViewModelHelper.GetDriverRequest(Driver);

                    var response = await driverRepository.CreateDriver(driverRequest,
                                                                       resourcesService.GetSetting("ClientId"));
                                                                       
                    // A null response goes to MessageHelper along with error statuses instead of
                    // being dereferenced here.
                    if (response != null && response.HttpResponse.IsSuccessStatusCode)
                    {
                        await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                              "Your account has been registered with success",
                                                              "OK");

                        // Runs Validate a second time before requesting the token. With unchanged
                        // fields it passes again and shows no alert.
                        await SignInAsync();
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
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

        public DelegateCommand OpenCallingCodesCommand => new DelegateCommand(OpenCallingCodes);

        /// <summary>
        /// Opens the code list modally inside a popup navigation page. The choice comes back
        /// through OnNavigatedTo.
        /// </summary>
        private async void OpenCallingCodes()
        {
            await NavigationService.NavigateAsync("PopupNavigationPage/CallingCodesPage", animated: true, useModalNavigation: true);
        }

        /// <summary>
        /// GetCountryCodes is async void, so Initialize returns before the codes arrive and
        /// SelectedCallingCode is set later.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            GetCountryCodes();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The 'as' cast yields null if the parameter holds another type. That clears any
            // earlier selection, and Validate then reports a missing calling code.
            if (parameters.ContainsKey("SelectedCallingCode"))
                SelectedCallingCode = parameters["SelectedCallingCode"] as CallingCodeViewModel;
        }

        /// <summary>
        /// Has no progress handling of its own and runs inside SignUp's indicator. The account has
        /// already been created by this point, and every failure path here navigates to the sign-in
        /// page.
        /// </summary>
        private async Task SignInAsync()
        {
            try
            {
                if ((await Validate()))
                {
                    var response = await securityRepository.GetToken(Driver.Email, Driver.Password);
                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        // Uses the same key and the same UTC basis as the sign-in page, so both
                        // flows leave an expiry in the same form.
                        resourcesService.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddSeconds(response.Data.Expires_in));
                        await secureStorageService.SetAsync(response.Data, "DriverToken");
                        await GetDriverInfo(response.Data.DriverId);
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                        await NavigationService.NavigateAsync("http://valvovia.example/SignInPage");
                    }
                }
            }
            catch (Exception ex)
            {
                // Navigates before the alert, so the message appears over the sign-in page and not
                // the form.
                await NavigationService.NavigateAsync("http://valvovia.example/SignInPage");
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      resourcesService.GetResource("UnknownErrorMessage"),
                                                      "OK");

                metricsService.TrackException(ex);
            }
        }

        /// <summary>
        /// Unlike the sign-in page's version, this one shows no progress and opens the profile page
        /// rather than the tickets page.
        /// </summary>
        private async Task GetDriverInfo(string driverId)
        {
            try
            {
                var response = await driverRepository.GetDriverInfo(driverId);
                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    await fileService.SaveFile("DriverId", response.Data.Id);
                    contextViewModel.Driver = ViewModelHelper.SetDriverInfo(response.Data);
                    // An absolute URI resets the navigation stack, so going back cannot return to
                    // the sign-up form.
                    await NavigationService.NavigateAsync("http://valvovia.example/MasterPage/CustomNavigationPage/ProfilePage");
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
					await NavigationService.NavigateAsync("http://valvovia.example/SignInPage");
                }
            }
            catch (Exception ex)
            {
                await NavigationService.NavigateAsync("http://valvovia.example/SignInPage");
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      resourcesService.GetResource("UnknownErrorMessage"),
                                                      "OK");

                metricsService.TrackException(ex);
            }
        }

        private async void GoBack()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Started from Initialize without being awaited. Its own try/catch and finally keep
        /// exceptions and the progress indicator contained.
        /// </summary>
        private async void GetCountryCodes()
        {
            try
            {
                dialogService.ShowProgress("Loading, please wait...");

                var responseCountryCodes = await settingsRepository.GetCountryCodes();
                if (responseCountryCodes.HttpResponse.IsSuccessStatusCode)
                {
                    // The converted list is held only in this local, and just the selected entry
                    // is kept.
                    var source = ViewModelHelper.SetCallingCodes(responseCountryCodes.Data, eventAggregator);
                    // If the server list has no entry with Code "US", FirstOrDefault yields null,
                    // and the user must pick a code from the popup before Validate passes.
                    SelectedCallingCode = source.FirstOrDefault(c => c.Code == "US");
                }
                else
                {
                    // Used only for an error status. An exception skips this branch and leaves
                    // SelectedCallingCode as it was.
                    SelectedCallingCode = new CallingCodeViewModel(eventAggregator)
                    {
                        Code = "US",
                        DialCode = "+1",
                        Name = "United States"
                    };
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
        /// Checks stop at the first failure and show one alert each. The order is first name, last
        /// name, email, calling code, phone number, password, then confirmation.
        /// </summary>
        private async Task<bool> Validate()
        {
            if (string.IsNullOrEmpty(Driver.FirstName))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'First name' cannot be empty",
                                                      "OK");
                return false;
            }		

            // Accepts ASCII letters and digits only, so a hyphenated or accented name fails. The
            // empty case is already rejected above, although the * pattern alone would accept it.
            if (!Regex.IsMatch(Driver.FirstName, "^[a-zA-Z0-9]*$"))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'First name' only accepts alphanumerics",
                                                      "OK");
                return false;
            }

            // Length is checked after the character rule, so a 40-character name containing a
            // hyphen gets the character message first.
            if (Driver.FirstName.Length > 32)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'First name' only accepts maximum 32 characters",
                                                      "OK");
                return false;
            }

            if (string.IsNullOrEmpty(Driver.LastName))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Last Name field cannot be empty",
                                                      "OK");
                return false;
            }

            if (!Regex.IsMatch(Driver.LastName, "^[a-zA-Z0-9]*$"))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'Last name' only accepts alphanumerics",
                                                      "OK");
                return false;
            }

            if (Driver.LastName.Length > 32)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'Last name' only accepts maximum 32 characters",
                                                      "OK");
                return false;
            }

            if (string.IsNullOrEmpty(Driver.Email))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Email field cannot be empty",
                                                      "OK");
                return false;
            }

            // Length is checked before the pattern, so an overlong address gets the length message
            // rather than the format one.
            if (Driver.Email.Length > 320)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'Email' only accepts maximum 320 characters",
                                                      "OK");
                return false;
            }

            // Requires a local part of word characters, dots or hyphens, then '@', one domain
            // label, then one or more suffixes of at least two word characters each. A one-letter
            // final suffix such as ".c" fails, while two suffixes such as ".co.uk" pass. In .NET,
            // \w also matches non-ASCII letters and digits.
            if (!Regex.IsMatch(Driver.Email, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$"))
            {
				await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Email field does not have the appropriate format, ex: valvovia@mail.example",
                                                      "OK");
                return false;
            }

            if (SelectedCallingCode == null)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Calling code is required",
                                                      "OK");
                return false;
            }

            // Only emptiness and length are checked, so the number may contain any characters,
            // such as spaces or a plus sign.
            if (string.IsNullOrEmpty(Driver.PhoneNumber))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Phone number field cannot be empty",
                                                      "OK");
                return false;
            }

            // At most 15 characters, counted on the raw text including any separators.
            if (Driver.PhoneNumber.Length > 15)
            {
				await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'Phone number' only accepts maximum 15 characters",
                                                      "OK");
                return false;
            }
            if (string.IsNullOrEmpty(Driver.Password))
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Password field cannot be empty",
                                                      "OK");
                return false;
            }

            // There is no minimum length.
            if (Driver.Password.Length > 32)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "The field 'Password' only accepts maximum 32 characters",
                                                      "OK");
                return false;
            }

            // Ordinal string comparison. A null ConfirmPassword never equals the non-empty
            // password that has reached this point.
            if (Driver.Password != ConfirmPassword)
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Passwords do not match.",
                                                      "OK");
                return false;
            }
            return true;
        }
    }
}
