/*
 * Backs the driver profile screen: it loads license states, the driver's record and calling codes
 * from the repositories, shows the record, and lets the user edit profile fields, change the
 * password or replace the avatar. Two copies of the record are kept: Driver is what the page
 * shows, and ClonedDriver collects profile edits until Save sends them and, on success, replaces
 * Driver. IsEditing and IsChangingPassword pick the active mode, and Validate checks that mode's
 * fields before any request goes out. Each server call is wrapped in a progress indicator;
 * non-success responses go to MessageHelper, and exceptions go to a generic alert plus metrics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using TalviTix.Core.Extensions;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Core.ViewModels
{
    public class UserPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Last photo picked or taken; PickImage and TakePhoto set it just before calling
        /// UpdateDriverPhoto, which reads its stream, so it must be assigned before that call.
        /// </summary>
        private MediaFile _image;

        private readonly IDriverRepository _driverRepository;
        private readonly IResourcesService _resourcesService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPermissionsService _permissionsService;
        private readonly IMetricsService _metricsService;
        private readonly ICameraService _cameraService;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// Shared context whose Driver supplies the DriverId for every load and edit request, and
        /// whose Avatar is kept in step with this page after an upload.
        /// </summary>
        private readonly ContextViewModel _contextViewModel;
        private readonly IDialogService _dialogService;

        private bool _isEditing;
        private bool _isChangingPassword;
        private bool _isNewPasswordVisible;
        private bool _isOldPasswordVisible;
        private bool _isConfirmPasswordVisible;
        /// <summary>
        /// Record as last loaded or saved; password changes are validated and sent from this
        /// object.
        /// </summary>
        private DriverViewModel _driver;
        /// <summary>
        /// Working copy for profile edits, filled from the same response as Driver and replaced on
        /// each successful load.
        /// </summary>
        private DriverViewModel _clonedDriver;
        private List<StateViewModel> _states;
        private StateViewModel _selectedState;
        private CallingCodeViewModel _selectedCallingCode;
        private string _confirmPassword;

        public UserPageViewModel(
            INavigationService navigationService,
            IDriverRepository driverRepository,
            IResourcesService resourcesService,
            IEventAggregator eventAggregator,
            IPermissionsService permissionsService,
            IMetricsService metricsService,
            ICameraService cameraService,
            ISettingsRepository settingsRepository,
            ContextViewModel contextViewModel,
            IDialogService dialogService)
            : base(navigationService)
        {
            _driverRepository = driverRepository;
            _resourcesService = resourcesService;
            _eventAggregator = eventAggregator;
            _permissionsService = permissionsService;
            _metricsService = metricsService;
            _cameraService = cameraService;
            _settingsRepository = settingsRepository;
            _contextViewModel = contextViewModel;
            _dialogService = dialogService;

            // Fixed page title passed to the base view model.
            Title = "User Page";
        }

        #region -- Public Properties --

        /// <summary>
        /// True while the profile form is editable; ShowPasswordFields and SwitchEditProfileFields
        /// each clear the other mode, so the two flags are not both set by these commands.
        /// </summary>
        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (_isEditing == value)
                {
                    return;
                }

                _isEditing = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Selects password mode, which also switches Validate to checking the password fields
        /// instead of the profile fields.
        /// </summary>
        public bool IsChangingPassword
        {
            get => _isChangingPassword;
            set
            {
                if (_isChangingPassword == value)
                {
                    return;
                }

                _isChangingPassword = value;
                RaisePropertyChanged();
            }
        }

        public bool IsNewPasswordVisible
        {
            get => _isNewPasswordVisible;
            set
            {
                if (_isNewPasswordVisible == value)
                {
                    return;
                }

                _isNewPasswordVisible = value;
                // The command getter builds a new DelegateCommand on every read, so raising change
                // for it makes bindings fetch a fresh instance along with the flag.
                RaisePropertyChanged(nameof(SwitchNewPasswordVisibilityCommand));
                RaisePropertyChanged();
            }
        }

        public bool IsOldPasswordVisible
        {
            get => _isOldPasswordVisible;
            set
            {
                if (_isOldPasswordVisible == value)
                {
                    return;
                }

                _isOldPasswordVisible = value;
                RaisePropertyChanged(nameof(SwitchOldPasswordVisibilityCommand));
                RaisePropertyChanged();
            }
        }

        public bool IsConfirmPasswordVisible
        {
            get => _isConfirmPasswordVisible;
            set
            {
                if (_isConfirmPasswordVisible == value)
                {
                    return;
                }

                _isConfirmPasswordVisible = value;
                RaisePropertyChanged(nameof(SwitchConfirmPasswordVisibilityCommand));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Replaced wholesale after a load or a successful Save; Equals on the reference skips the
        /// notification when the same object is assigned again.
        /// </summary>
        public DriverViewModel Driver
        {
            get => _driver;
            set
            {
                if (Equals(_driver, value))
                {
                    return;
                }

                _driver = value;
                RaisePropertyChanged();
            }
        }

        public DriverViewModel ClonedDriver
        {
            get => _clonedDriver;
            set
            {
                if (Equals(_clonedDriver, value))
                {
                    return;
                }

                _clonedDriver = value;
                // Raising change for these two commands makes bindings re-read them, and each read
                // returns a new DelegateCommand.
                RaisePropertyChanged(nameof(SwitchEditProfileFieldsCommand));
                RaisePropertyChanged(nameof(HidePasswordFieldsCommand));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// List built from the license-state response; GetDriverInfo searches it, so it is loaded
        /// first in Initialize.
        /// </summary>
        public List<StateViewModel> States
        {
            get => _states;
            set
            {
                if (Equals(_states, value))
                {
                    return;
                }

                _states = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Chosen license state; Save copies its Code into ClonedDriver only when it is not null.
        /// </summary>
        public StateViewModel SelectedState
        {
            get => _selectedState;
            set
            {
                if (Equals(_selectedState, value))
                {
                    return;
                }

                _selectedState = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set either from the country-code lookup at load time or from the CallingCodesPage result
        /// in OnNavigatedTo; Save copies its Code when it is not null.
        /// </summary>
        public CallingCodeViewModel SelectedCallingCode
        {
            get => _selectedCallingCode;
            set
            {
                if (Equals(_selectedCallingCode, value))
                {
                    return;
                }

                _selectedCallingCode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Compared ordinally, so a change in letter case alone still counts as a new value and
        /// raises the notification.
        /// </summary>
        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (string.Equals(_confirmPassword, value, StringComparison.Ordinal))
                {
                    return;
                }

                _confirmPassword = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region -- Public Commands --

        public DelegateCommand SwitchEditProfileFieldsCommand
        {
            // Every read returns a new command instance wrapping the same handler.
            get => new DelegateCommand(SwitchEditProfileFields);
        }

        /// <summary>
        /// Enters profile edit mode, leaves password mode and blanks the password fields on the
        /// working copy so the profile form starts without password text.
        /// </summary>
        void SwitchEditProfileFields()
        {
            IsEditing = true;
            IsChangingPassword = false;
            ClonedDriver.Password = string.Empty;
            ClonedDriver.OldPassword = string.Empty;
        }

        public DelegateCommand CancelEditingCommand
        {
            get => new DelegateCommand(CancelEditing);
        }

        /// <summary>
        /// Only leaves edit mode; ClonedDriver keeps whatever was typed, and
        /// SwitchEditProfileFields does not reload it, so those values reappear the next time
        /// editing starts.
        /// </summary>
        void CancelEditing()
        {
            IsEditing = false;
        }

        public DelegateCommand SaveCommand
        {
            get => new DelegateCommand(Save);
        }

        /// <summary>
        /// The progress indicator is shown before validation, so a validation alert appears while
        /// it is still up; finally hides it on every path, including when Validate fails and
        /// nothing is sent.
        /// </summary>
        async void Save()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                var valid = await Validate();
                if (valid)
                {
                    // Without a selection the working copy keeps the state code it was loaded
                    // with.
                    if (SelectedState != null)
                    {
                        ClonedDriver.LicenseStateCode = SelectedState.Code;
                    }

                    if (SelectedCallingCode != null)
                    {
                        ClonedDriver.CountryCode = SelectedCallingCode.Code;
                    }

                    // The request is built once and reused after success to rebuild Driver, so the
                    // shown record matches exactly what was sent.
                    var driverRequest = ViewModelHelper.GetDriverRequest(ClonedDriver);

                    // The update targets the id stored on ClonedDriver, unlike UpdatePassword,
                    // which uses the id from the shared context.
                    var response = await _driverRepository.EditDriver(driverRequest, ClonedDriver.DriverId);

                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "Your account has been updated", "OK");
                        // A copy of ClonedDriver becomes the shown Driver only after the server
                        // accepts the change; a failed save leaves Driver as it was.
                        Driver = ViewModelHelper.SetDriverInfo(driverRequest);
                        IsEditing = false;
                    }
                    else
                    {
                        // Non-success responses stay in edit mode, so the user can correct the
                        // fields and press Save again.
                        await MessageHelper.ShowErrorMessage(response, _dialogService, _resourcesService, _metricsService);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from validation or request building, ends here with
                // a generic alert and is reported to metrics.
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        public DelegateCommand ShowPasswordFieldsCommand
        {
            get => new DelegateCommand(ShowPasswordFields);
        }

        /// <summary>
        /// Leaves profile edit mode first, so Validate then checks the password fields rather than
        /// the profile fields.
        /// </summary>
        void ShowPasswordFields()
        {
            IsEditing = false;
            IsChangingPassword = true;
        }

        public DelegateCommand HidePasswordFieldsCommand
        {
            get => new DelegateCommand(HidePasswordFields);
        }

        /// <summary>
        /// Leaves password mode and blanks the working copy's password fields; ConfirmPassword and
        /// the password fields on Driver are not changed here.
        /// </summary>
        void HidePasswordFields()
        {
            IsChangingPassword = false;
            ClonedDriver.Password = string.Empty;
            ClonedDriver.OldPassword = string.Empty;
        }

        public DelegateCommand UpdatePasswordCommand
        {
            get => new DelegateCommand(UpdatePassword);
        }

        /// <summary>
        /// Validate runs in password mode here and checks the fields on Driver, and the request
        /// below is built from Driver too, so the entered passwords must be bound to Driver for
        /// this path.
        /// </summary>
        async void UpdatePassword()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                var isValid = await Validate();

                if (isValid)
                {
                    var driver = ViewModelHelper.GetDriverRequest(Driver);

                    var response = await _driverRepository.EditDriver(driver, _contextViewModel.Driver.DriverId);

                    // A null response falls through to MessageHelper with that null value.
                    if (response != null && response.HttpResponse.IsSuccessStatusCode)
                    {
                        await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "Your account has been updated", "OK");
                        // Only success leaves password mode; on failure the fields stay filled for
                        // another attempt.
                        IsChangingPassword = false;
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, _dialogService, _resourcesService, _metricsService);
                    }
                }
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        public DelegateCommand SwitchOldPasswordVisibilityCommand
        {
            get => new DelegateCommand(SwitchOldPasswordVisibility);
        }

        /// <summary>
        /// Toggles whether the old password is shown in clear text; the setter raises change for
        /// the flag and for this command.
        /// </summary>
        void SwitchOldPasswordVisibility()
        {
            IsOldPasswordVisible = !IsOldPasswordVisible;
        }

        public DelegateCommand SwitchNewPasswordVisibilityCommand
        {
            get => new DelegateCommand(SwitchNewPasswordVisibility);
        }

        void SwitchNewPasswordVisibility()
        {
            IsNewPasswordVisible = !IsNewPasswordVisible;
        }

        public DelegateCommand SwitchConfirmPasswordVisibilityCommand
        {
            get => new DelegateCommand(SwitchConfirmPasswordVisibility);
        }

        void SwitchConfirmPasswordVisibility()
        {
            IsConfirmPasswordVisible = !IsConfirmPasswordVisible;
        }

        /// <summary>
        /// Opens a choice between picking an existing photo and taking a new one; both routes end
        /// in UpdateDriverPhoto.
        /// </summary>
        public DelegateCommand UploadAvatarCommand
        {
            get => new DelegateCommand(UploadAvatar);
        }

        async void UploadAvatar()
        {
            List<IActionSheetButton> buttons = new List<IActionSheetButton>();
            buttons.Add(ActionSheetButton.CreateCancelButton("Cancel"));
            // Each button runs its handler directly; PickImage and TakePhoto are async void, so
            // the action sheet call does not wait for the upload to finish.
            buttons.Add(ActionSheetButton.CreateButton("Choose photo", PickImage));
            buttons.Add(ActionSheetButton.CreateButton("Take photo", TakePhoto));

            await _dialogService.DisplayActionSheetAsync(_resourcesService.GetResource("AppName"), buttons.ToArray());
        }

        public DelegateCommand OpenCallingCodesCommand
        {
            get => new DelegateCommand(OpenCallingCodes);
        }

        async void OpenCallingCodes()
        {
            // Opens the calling-code list modally; the choice comes back through OnNavigatedTo
            // under the key "SelectedCallingCode".
            await NavigationService.NavigateAsync("PopupNavigationPage/CallingCodesPage", useModalNavigation: true, animated: true);
        }
        #endregion

        #region -- Overrides --

        /// <summary>
        /// The awaits make the loads run one after another: states must exist before GetDriverInfo
        /// picks SelectedState, and GetCountryCodes reads ClonedDriver.CountryCode, so it must
        /// follow GetDriverInfo.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Getting the state list and setting it
            await GetLicenseState();

            // Getting the info of the current driver and setting it
            await GetDriverInfo();

            // Each load handles its own failures, so a failed step does not stop the next one from
            // running.
            await GetCountryCodes();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The key is only present when returning from CallingCodesPage; the as cast yields
            // null for any other type, and that null is then stored as the selection.
            if (parameters.ContainsKey("SelectedCallingCode"))
            {
                SelectedCallingCode = parameters["SelectedCallingCode"] as CallingCodeViewModel;
            }
        }
        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Replaces States only on success; on failure States keeps its previous value, which is
        /// null on the first load.
        /// </summary>
        private async Task GetLicenseState()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                var response = await _settingsRepository.GetLicenseState();

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    States = ViewModelHelper.SetStates(response.Data);
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, _dialogService, _resourcesService, _metricsService);
                }
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Driver and ClonedDriver come from two separate SetDriverInfo calls on the same response
        /// data rather than one shared result.
        /// </summary>
        private async Task GetDriverInfo()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                var response = await _driverRepository.GetDriverInfo(_contextViewModel.Driver.DriverId);

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    Driver = ViewModelHelper.SetDriverInfo(response.Data);
                    ClonedDriver = ViewModelHelper.SetDriverInfo(response.Data);
                    // Password fields on the working copy start empty whatever the response held.
                    ClonedDriver.OldPassword = string.Empty;
                    ClonedDriver.Password = string.Empty;

                    // Selection is skipped when the driver has no state code or the list is empty;
                    // a code with no matching state gives a null SelectedState.
                    if (!string.IsNullOrEmpty(Driver.LicenseStateCode) &&
                            States != null && States.Any())
                    {
                        SelectedState = States.FirstOrDefault(s => s.Code == ClonedDriver.LicenseStateCode);
                    }
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, _dialogService, _resourcesService, _metricsService);
                }
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Returns true only when the server accepts the image; callers use the result to decide
        /// which alert to show and whether to restore the old avatar.
        /// </summary>
        private async Task<bool> UpdateDriverPhoto()
        {
            try
            {
                // The whole picked or captured file is read into a byte array and sent in one
                // request.
                var response = await _driverRepository.UploadDriverPicture(_contextViewModel.Driver.DriverId, _image.GetStream().ToBytes());

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    // The random id query gives every successful upload a different avatar string,
                    // so the property changes even if the server returns the same address.
                    Driver.Avatar = $"{response.Data}?id={Guid.NewGuid()}";
                    // Copies the new avatar into the shared context so other users of
                    // ContextViewModel see it.
                    _contextViewModel.Driver.Avatar = Driver.Avatar;
                    return true;
                }
                else
                {
                    // A non-success response returns false without an alert here; the caller shows
                    // its own message.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // On an exception this alert is shown, and the caller then also shows its
                // upload-failure message, because false is returned.
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
                return false;
            }
        }

        /// <summary>
        /// Unlike TakePhoto, the displayed avatar is not switched to the local file before upload;
        /// it changes only when UpdateDriverPhoto succeeds.
        /// </summary>
        private async void PickImage()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                await _permissionsService.RequestStoragePermission(async (granted) =>
                {
                    if (granted)
                    {
                        var file = await _cameraService.PickPhoto(300);

                        if (file != null)
                        {
                            // Remembers the current avatar, or an empty string when there is none,
                            // so a failed upload can put it back.
                            var driverAvatar = string.Empty;

                            if (!string.IsNullOrEmpty(Driver.Avatar))
                            {
                                driverAvatar = Driver.Avatar;
                            }

                            _image = file;

                            if (await UpdateDriverPhoto())
                            {
                                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "Your avatar has been updated", "OK");
                            }
                            else
                            {
                                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "We got problems uploading avatar, please try again", "OK");
                                Driver.Avatar = driverAvatar;
                            }
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("EnableStoragePermissionsMessage"), "OK");
                    }
                });
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Same flow as PickImage, but it also requires camera support and availability and shows
        /// the local file as the avatar while it uploads.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                await _permissionsService.RequestCameraPermission(async (granted) =>
                {
                    if (granted)
                    {
                        if (_cameraService.IsTakePhotoSupported && _cameraService.IsCameraAvailable)
                        {
                            var file = await _cameraService.TakePhoto(300);

                            if (file != null)
                            {
                                var driverAvatar = string.Empty;

                                if (!string.IsNullOrEmpty(Driver.Avatar))
                                {
                                    driverAvatar = Driver.Avatar;
                                }

                                _image = file;
                                // Shows the captured local file right away; success replaces it
                                // with the server address and failure restores driverAvatar.
                                Driver.Avatar = file.Path;

                                if (await UpdateDriverPhoto())
                                {
                                    await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "Your avatar has been updated", "OK");
                                }
                                else
                                {
                                    await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), "We got problems uploading avatar, please try again", "OK");
                                    Driver.Avatar = driverAvatar;
                                }
                            }
                        }
                        else
                        {
                            // Reached when permission is granted but the device cannot take
                            // photos.
                            await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetSetting("CameraUnavailableMessage"), "OK");
                        }
                    }
                    else
                    {
                        await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("EnableCameraPermissionsMessage"), "OK");
                    }
                });
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        /// <summary>
        /// The built calling-code list is used only to find the driver's current code and is not
        /// stored on the view model.
        /// </summary>
        private async Task GetCountryCodes()
        {
            try
            {
                _dialogService.ShowProgress("Loading, please wait...");

                var response = await _settingsRepository.GetCountryCodes();

                if (response.HttpResponse.IsSuccessStatusCode)
                {
                    var callingCodes = ViewModelHelper.SetCallingCodes(response.Data, _eventAggregator);

                    // FirstOrDefault leaves SelectedCallingCode null when no code matches the
                    // driver's country code.
                    SelectedCallingCode = callingCodes.FirstOrDefault(c => c.Code == ClonedDriver.CountryCode);
                }
                else
                {
                    await MessageHelper.ShowErrorMessage(response, _dialogService, _resourcesService, _metricsService);
                }
            }
            catch (Exception ex)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), _resourcesService.GetResource("UnknownErrorMessage"), "OK");
                _metricsService.TrackException(ex);
            }
            finally
            {
                _dialogService.HideProgress();
            }
        }

        /// <summary>
        /// Collects every failing rule into one message and shows it once. With IsChangingPassword
        /// set only the password fields on Driver and their confirmation are checked; otherwise
        /// only name, email and phone on ClonedDriver.
        /// </summary>
        private async Task<bool> Validate()
        {
            bool hasError = false;
            var sb = new StringBuilder();

            // The checks use else-if chains, so each field adds at most one message, and every
            // failing field is reported in the same alert.
            if (IsChangingPassword)
            {
                if (string.IsNullOrEmpty(Driver.OldPassword))
                {
                    sb.AppendLine("- Old password is required");
                    hasError = true;
                }
                else if (Driver.OldPassword.Length > 32)
                {
                    sb.AppendLine("- The field 'Old password' only accepts maximum 32 characters");
                    hasError = true;
                }

                if (string.IsNullOrEmpty(Driver.Password))
                {
                    sb.AppendLine("- New password is required");
                    hasError = true;
                }
                else if (Driver.Password.Length > 32)
                {
                    sb.AppendLine("- The field 'New password' only accepts maximum 32 characters");
                    hasError = true;
                }

                // Plain equality also holds when both are null or empty, so two empty fields add
                // this line as well as both required messages.
                if (Driver.OldPassword == Driver.Password)
                {
                    sb.AppendLine("- Old password and New password have to be different");
                    hasError = true;
                }

                // Null is treated as an empty string on both sides, so an unset new password and
                // an unset confirmation count as matching; the comparison is ordinal.
                if (!string.Equals(Driver.Password ?? "", ConfirmPassword ?? ""))
                {
                    sb.AppendLine("- Passwords do not match");
                    hasError = true;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(ClonedDriver.FirstName))
                {
                    sb.AppendLine("- The field 'First name' is required");
                    hasError = true;
                }
                else if (!Regex.IsMatch(ClonedDriver.FirstName, "^[a-zA-Z0-9]*$"))
                {
                    sb.AppendLine("- The field 'First name' only accepts alphanumerics");
                    hasError = true;
                }
                else if (ClonedDriver.FirstName.Length > 32)
                {
                    sb.AppendLine("- The field 'First name' only accepts maximum 32 characters");
                    hasError = true;
                }

                if (string.IsNullOrEmpty(ClonedDriver.LastName))
                {
                    sb.AppendLine("- The field 'Last name' is required");
                    hasError = true;
                }
                else if (!Regex.IsMatch(ClonedDriver.LastName, "^[a-zA-Z0-9]*$"))
                {
                    sb.AppendLine("- The field 'Last name' only accepts alphanumerics");
                    hasError = true;
                }
                else if (ClonedDriver.LastName.Length > 32)
                {
                    sb.AppendLine("- The field 'Last name' only accepts maximum 32 characters");
                    hasError = true;
                }

                if (string.IsNullOrEmpty(ClonedDriver.Email))
                {
                    sb.AppendLine("- The field 'Email' is required");
                    hasError = true;
                }
                else if (!Regex.IsMatch(ClonedDriver.Email.Trim(), "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$"))
                {
                    sb.AppendLine("- The field 'Email' does not have the appropriate format, Ex: driver@mail.example");
                    hasError = true;
                }
                else if (ClonedDriver.Email.Length > 320)
                {
                    sb.AppendLine("- The field 'Email' only accepts maximum 320 characters");
                    hasError = true;
                }

                if (string.IsNullOrEmpty(ClonedDriver.PhoneNumber))
                {
                    sb.AppendLine("- The field 'Phone number' is required");
                    hasError = true;
                }
                else if (ClonedDriver.PhoneNumber.Length > 15)
                {
                    sb.AppendLine("- The field 'Phone number' only accepts maximum 15 characters");
                    hasError = true;
                }
            }

            // A single alert carries every collected line, one per failing rule.
            if (hasError)
            {
                await _dialogService.DisplayAlertAsync(_resourcesService.GetResource("ApplicationName"), sb.ToString(), "OK");
            }

            sb.Clear();

            return !hasError;
        }
        #endregion
    }
}
