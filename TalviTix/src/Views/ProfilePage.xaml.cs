/*
 * Code-behind for a profile page that checks a password-change form as the user types. The
 * text-changed handlers for the old, new and confirm entries store the text and switch each
 * field's box and label between WarningColor and InitColor. They call ValidatePassword, which
 * compares the new and confirm values and swaps the save button for its disabled twin on a
 * mismatch. PasswordRulesVerification shows one message per unmet rule, but only after the
 * new-password entry has been focused. When the view model starts a password change, the page
 * scrolls to the password frame.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TalviTix.Core.ViewModels;
using TalviTix.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;

namespace TalviTix.Views
{
    public partial class ProfilePage : ContentPage
    {
        private UserPageViewModel viewModel;

        /// <summary>
        /// Both stay null until their entry first changes, so ValidatePassword does nothing until
        /// both fields have been edited.
        /// </summary>
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        /// <summary>
        /// Set on the first focus of the new-password entry and never cleared, so rule messages
        /// keep updating after it loses focus.
        /// </summary>
        public bool NewPasswordFocused { get; set; }

        public Color WarningColor = Color.Red;
        public Color InitColor = Color.Gray;

        /// <summary>
        /// Each pattern is a lookahead, so IsMatch is true when at least one matching character
        /// appears anywhere in the text. This one checks for one of the listed punctuation
        /// characters.
        /// </summary>
        public Regex RegexUpperSpecialCharacter { get; set; } = new Regex("(?=.*[][\\\\¡'\"!@#$%&*¿/(?,;:<>)_+=|.^}{-])");
        public Regex RegexUpperCaseLetter { get; set; } = new Regex("(?=.*[A-Z])");
        public Regex RegexLowerCaseLetter { get; set; } = new Regex("(?=.*[a-z])");
        public Regex RegexNumber { get; set; } = new Regex("(?=.*[0-9])");

        public ProfilePage()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
            // Read after InitializeComponent, which applies the markup. A BindingContext of
            // another type makes the cast throw, and a null one makes the next line throw.
            viewModel = (UserPageViewModel)BindingContext;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChangingPassword" && viewModel.IsChangingPassword)
            {
                // Waits 100 ms after the flag turns true before scrolling the password frame to
                // the end of the visible area.
                await Task.Delay(100);
                await scroll.ScrollToAsync(passwordFrame, ScrollToPosition.End, true);
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The PrimaryColor resource must exist and its string form must parse as hex, or this
            // throws.
            this.SetNavigationBarColor(Color.FromHex(Application.Current.Resources["PrimaryColor"].ToString()));
        }

        void OldPassWord_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                OldPassWordBoxView.Color = WarningColor;
                OldPasswordLabel.TextColor = WarningColor;
            }
            else
            {
                OldPassWordBoxView.Color = InitColor;
                OldPasswordLabel.TextColor = InitColor;
            }
        }

        void NewPassWord_TextChanged(object sender, TextChangedEventArgs e)
        {
            NewPassword = e.NewTextValue;
            // Clearing the field after it was focused paints the warning and reruns the rules, so
            // with empty text every rule message shows. Empty text before any focus falls to the
            // else branch and keeps the initial colors.
            if (string.IsNullOrEmpty(e.NewTextValue) && NewPasswordFocused)
            {
                PasswordBoxView.Color = WarningColor;
                PasswordLabel.TextColor = WarningColor;
                PasswordRulesVerification();
            }
            else
            {
                if (NewPasswordFocused)
                {
                    MessagePasswordVerification.IsVisible = false;
                    PasswordRulesVerification();
                }
                ValidatePassword();
                PasswordBoxView.Color = InitColor;
                PasswordLabel.TextColor = InitColor;
            }
        }

        void ConfirmPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConfirmPassword = e.NewTextValue;
            // Runs before the empty check so the warning wins. Two empty strings are equal and not
            // null, so ValidatePassword sets InitColor, then the lines below repaint it red.
            ValidatePassword();
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                ConfirmPasswordBoxView.Color = WarningColor;
                ConfirmPasswordLabel.TextColor = WarningColor;
            }
        }

        public void ValidatePassword()
        {
            // Null means never edited. An empty string still takes part in the comparison.
            if (ConfirmPassword != null && NewPassword != null)
            {
                if (!string.Equals(NewPassword, ConfirmPassword))
                {
                    MessagePassword.IsVisible = true;
                    ConfirmPasswordBoxView.Color = WarningColor;
                    ConfirmPasswordLabel.TextColor = WarningColor;

                    SaveButton.IsVisible = false;
                    SaveButtonDisable.IsVisible = true;
                }
                else
                {
                    MessagePassword.IsVisible = false;
                    ConfirmPasswordBoxView.Color = InitColor;
                    ConfirmPasswordLabel.TextColor = InitColor;

                    SaveButtonDisable.IsVisible = false;
                    SaveButton.IsVisible = true;
                }
            }
        }

        void ExtendedEntry_Focused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                NewPasswordFocused = true;
            }
        }

        public void PasswordRulesVerification()
        {
            // Allowed length is 6 to 32 inclusive: 5 or 33 characters shows the message, while 6
            // and 32 hide it. A cleared (null) password counts as empty.
            if ((NewPassword ?? "").Length < 6 ||
               (NewPassword ?? "").Length > 32)
            {
                MessageMinimumCharacters.IsVisible = true;
            }
            else
            {
                MessageMinimumCharacters.IsVisible = false;
            }
            // The rules are checked independently, so several messages can show at once. For
            // "abc", the length, special-character, upper-case and number messages show, and the
            // lower-case one hides.
            if (!RegexUpperSpecialCharacter.IsMatch(NewPassword ?? ""))
            {
                MessageSpecialCharacter.IsVisible = true;
            }
            else
            {
                MessageSpecialCharacter.IsVisible = false;
            }
            if (!RegexUpperCaseLetter.IsMatch(NewPassword ?? ""))
            {
                MessageUpperCase.IsVisible = true;
            }
            else
            {
                MessageUpperCase.IsVisible = false;
            }
            if (!RegexLowerCaseLetter.IsMatch(NewPassword ?? ""))
            {
                MessageLowerCase.IsVisible = true;
            }
            else
            {
                MessageLowerCase.IsVisible = false;
            }
            if (!RegexNumber.IsMatch(NewPassword ?? ""))
            {
                MessageNumber.IsVisible = true;
            }
            else
            {
                MessageNumber.IsVisible = false;
            }
        }
    }
}
