/*
 * Checks the email entry as the user types and keeps the hint label, the send button's colour and
 * the view model's IsEnableButton flag in step with whether the text looks like an email address.
 */
using System.Text.RegularExpressions;
using TalviTix.Core.ViewModels;
using Xamarin.Forms;

namespace TalviTix.Views
{
    public partial class RecoverPasswordPage : ContentPage
    {
        public RecoverPasswordPage(RecoverPasswordPageViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }

        private void ExtendedEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var viewModel = (RecoverPasswordPageViewModel)BindingContext;
            if (Regex.IsMatch(e.NewTextValue, "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$"))
            {
                emailLabel.IsVisible = false;
                SendPasswordButton.BackgroundColor = Xamarin.Forms.Color.FromHex("#2e3849");
                // The cast yields null when no BindingContext is set, so only the visuals change
                // then.
                if (viewModel != null)
                {
                    viewModel.IsEnableButton = true;
                }
            }
            else
            {
                emailLabel.IsVisible = true;
                SendPasswordButton.BackgroundColor = Xamarin.Forms.Color.FromHex("#b7b7b7");
                if (viewModel != null)
                {
                    viewModel.IsEnableButton = false;
                }
            }
        }
    }
}
