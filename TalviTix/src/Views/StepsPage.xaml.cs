/*
 * Drives a step-by-step form shown in a carousel, with Back and Next buttons. Each carousel
 * position change updates the buttons and the final-step flag, then loads that step's detail
 * through the view model. Next validates and saves before moving on, or skips both when the form
 * is read-only, and on the last step it finishes instead of advancing.
 */
#region Using Directives

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


using CarouselView.FormsPlugin.Abstractions;
using TalviTix.Core.ViewModels;
using TalviTix.Infrastructure.Resources;

#endregion

namespace TalviTix.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StepsPage : ContentPage
	{

		#region Constructors

		public StepsPage()
		{
			InitializeComponent();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

			// BindingContext is set by the XAML, so this must run after InitializeComponent; every
			// handler below uses this view model.
			StepsPageViewModel = (StepsPageViewModel)BindingContext;
		}


        #endregion

        #region UI Properties

        public StepsPageViewModel StepsPageViewModel { get; set; }

        public int SelectedPosition { get; set; }

        public bool IsFinalStep { get; set; }

        #endregion

        #region Event Handlers

        void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            SelectedPosition = e.NewValue;
            btnBack.IsVisible = true;
            // Rebinding lets Next follow IsNextButtonVisible again after a read-only last step hid
            // it directly.
            btnNext.SetBinding(IsVisibleProperty, "IsNextButtonVisible");
            IsFinalStep = false;

            if (SelectedPosition == 0)
            {
                btnBack.IsVisible = false;
            }
            else if (SelectedPosition == StepsPageViewModel.Form?.Steps?.Count - 1)
            {
                IsFinalStep = true;

                if (StepsPageViewModel.IsReadOnly)
                {
                    btnNext.IsVisible = false;
                }
            }

            LoadStepDetail();
        }

        async void LoadStepDetail()
        {
            try
            {
                if (StepsPageViewModel.Form.Steps != null)
                {
                    // An out-of-range index throws here and ends up in the generic error alert
                    // below.
                    StepsPageViewModel.SelectedStep = StepsPageViewModel.Form.Steps[carousel.Position];

                    await StepsPageViewModel.GetStepDetail(StepsPageViewModel.SelectedStep.Id);
                }
            }
            catch (Exception)
            {
                await DisplayAlert(AppResources.ResourceManager.GetString("ApplicationName"), AppResources.ResourceManager.GetString("UnknownErrorMessage"), "OK");
            }
        }

        void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Back is hidden at position 0, so this does not go below zero.
            SelectedPosition--;
            carousel.Position = SelectedPosition;
        }

        async void BtnNext_Clicked(object sender, EventArgs e)
        {
			if (StepsPageViewModel.IsReadOnly) 
			{
				carousel.Position = ++SelectedPosition;
			}
			else if (StepsPageViewModel.Validate())
			{
				if (await StepsPageViewModel.Save()) 
				{
					// On the last step a successful save finishes the form rather than moving the
					// carousel.
					if (IsFinalStep) 
					{
						await StepsPageViewModel.Finish();
					}
					else 
					{
						carousel.Position = ++SelectedPosition;
					}
				}
			}
			else if (StepsPageViewModel.FailedControl != null) 
			{
				// Flags the control that failed validation so it can be brought into focus.
				StepsPageViewModel.FailedControl.ShowControlToFocus = true;
			}
        }

		async void TapGestureRecognizer_Tapped(object sender, EventArgs e) 
		{
			// Saves the current step without moving the carousel, and the save result is ignored.
			if (StepsPageViewModel.Validate()) 
			{
				await StepsPageViewModel.Save();
			}
		}

		#endregion
		
	}
}
