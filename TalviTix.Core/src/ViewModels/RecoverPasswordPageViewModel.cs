/*
 * Backs the password-recovery screen. It holds the email the user types and, when the recover
 * command runs, asks the driver repository to send a recovery email. On success it shows a
 * confirmation and returns to the previous page; an error response goes to MessageHelper. A
 * progress indicator stays up for the whole command and is hidden in a finally block, so it closes
 * whether the call succeeds, returns an error status or throws. The client logo address is copied
 * from the shared ContextViewModel once, at construction.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using TalviTix.Core.Helpers;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Repositories;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models;

namespace TalviTix.Core.ViewModels
{
	public class RecoverPasswordPageViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IDriverRepository driverRepository;
        private readonly IMetricsService metricsService;
        private readonly IResourcesService resourcesService;
        private string clientLogoUrl;
        private string email;
        private bool isPasswordVisible;
        private bool isEnableButton;

        public RecoverPasswordPageViewModel(INavigationService navigationService,
                                            IDialogService dialogService,
                                            IDriverRepository driverRepository,
                                            IMetricsService metricsService,
                                            ContextViewModel contextViewModel,
                                            IResourcesService resourcesService)
            : base(navigationService)
        {
            this.dialogService = dialogService;
            this.driverRepository = driverRepository;
            this.metricsService = metricsService;
            this.resourcesService = resourcesService;

            // Read once here, so later changes to the context's client do not reach this property.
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

        public string Email
        {
            get { return email; }
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                    return;

                email = value;
                OnPropertyChanged(nameof(Email));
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
                // The command getter builds a new DelegateCommand on every read, so raising a
                // change for it makes bindings fetch a fresh instance along with the new
                // visibility value.
                OnPropertyChanged(nameof(SwitchPasswordVisibilityCommand));
                OnPropertyChanged(nameof(IsPasswordVisible));
            }
        }

		/// <summary>
		/// Gates RecoverPassword. While this is false, running the command only shows and hides the
		/// progress indicator and sends no request.
		/// </summary>
		public bool IsEnableButton
		{
			get { return isEnableButton; }
			set
			{
				if (isEnableButton == value)
					return;

				isEnableButton = value;
				OnPropertyChanged(nameof(IsEnableButton));
			}
		}

		#endregion -- Public properties --

		/// <summary>
		/// Expression-bodied, so each read returns a new command object.
		/// </summary>
		public DelegateCommand GoBackCommand => new DelegateCommand(GoBack);

        public DelegateCommand SwitchPasswordVisibilityCommand => new DelegateCommand(SwitchPasswordVisibility);

        private void SwitchPasswordVisibility()
        {
            IsPasswordVisible = !IsPasswordVisible;
        }

        private async void GoBack()
        {
            await NavigationService.GoBackAsync();
        }

        public DelegateCommand RecoverPasswordCommand => new DelegateCommand(RecoverPassword);

        /// <summary>
        /// This is async void, so callers cannot await it. Any exception thrown inside the try
        /// block is caught below instead of escaping.
        /// </summary>
        private async void RecoverPassword()
        {
			try
			{
                dialogService.ShowProgress("Loading, please wait...");

				if (IsEnableButton)
                {
                    var response = await driverRepository.RecoverPassword(Email);
                    // Only a success status counts. Any other response is passed whole to
                    // MessageHelper, together with the dialog, resource and metrics services it
                    // uses to report it.
                    if (response.HttpResponse.IsSuccessStatusCode)
                    {
                        await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                              "Password recovery link sent successfully",
                                                              "OK");

                        // Runs only after the user dismisses the success alert, because that alert
                        // is awaited first.
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        await MessageHelper.ShowErrorMessage(response, dialogService, resourcesService, metricsService);
                    }
                }
                
			}
			catch (Exception ex)
			{
                // Reached when anything in the try block throws. The fixed message is shown before
                // the exception is sent to metrics.
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                                                      "Could not send the email with the instructions to reset the password.",
                                                      "OK");
                
                metricsService.TrackException(ex);
			}
			finally
			{
                // Runs after success, an error status, an exception or a disabled button alike, so
                // the indicator opened above is closed on every path out of the command.
                dialogService.HideProgress();
			}
        }
    }
}
