/*
 * Builds a sign-up form in code and checks it live as the user types. Each entry's TextChanged
 * handler stores the new text in a property, recolours that field's title and underline, updates
 * any hint labels, then calls ValidateFields. ValidateFields reads those properties and the hints'
 * IsVisible flags back to choose between the active and the grey sign-up button. Entries and
 * commands are bound by path name, so the binding context must expose those names.
 * InitializeComponent must run first, because the handlers use the labels and lines it creates.
 */
using FFImageLoading.Forms;
using TalviTix.Controls;
using TalviTix.Extensions;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalviTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        /// <summary>
        /// Left null by the constructor and assigned only in InitializeComponent.
        /// </summary>
        private Label FirstNameLabel, LastNameLabel, EmailLabel, PhoneNumberLabel, PasswordLabel, ConfirmPasswordLabel;
        private BoxView FirstNameBoxView, LastNameBoxView, EmailBoxView, PhoneBoxView, PasswordBoxView, ConfirmPasswordBoxView;
        private Label MessageEmail, MessagePasswordVerification, MessageLowerCase, MessageUpperCase, MessageNumber,
                      MessageSpecialCharacter, MessageMinimumCharacters, MessagePassword;
        private Button SignUpButton, SignUpButtonDisable;

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// Used by MarkEmpty and ValidateFields to flag an empty or mismatched field and to restore
        /// a valid one.
        /// </summary>
        public Color WarningColor = Color.Red;
        public Color InitColor = Color.Gray;

        public Regex RegexEmail { get; set; } = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$");
        /// <summary>
        /// Each password rule is a lookahead preceded by ".*", so IsMatch succeeds if a qualifying
        /// character appears anywhere in the text.
        /// </summary>
        public Regex RegexUpperSpecialCharacter { get; set; } = new Regex("(?=.*[][\\\\¡'\"!@#$%&*¿/(?,;:<>)_+=|.^}{-])");
        public Regex RegexUpperCaseLetter { get; set; } = new Regex("(?=.*[A-Z])");
        public Regex RegexLowerCaseLetter { get; set; } = new Regex("(?=.*[a-z])");
        public Regex RegexNumber { get; set; } = new Regex("(?=.*[0-9])");

        public SignUpPage()
        {
            InitializeComponent();
        }

        void FirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            FirstName = e.NewTextValue;
            MarkEmpty(FirstNameLabel, FirstNameBoxView, FirstName);
            ValidateFields();
        }

        void LastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            LastName = e.NewTextValue;
            MarkEmpty(LastNameLabel, LastNameBoxView, LastName);
            ValidateFields();
        }

        void Email_TextChanged(object sender, TextChangedEventArgs e)
        {
            Email = e.NewTextValue;
            MarkEmpty(EmailLabel, EmailBoxView, Email);
            // An empty or null email does not match, so the format message shows once the field
            // has been cleared.
            MessageEmail.IsVisible = !RegexEmail.IsMatch(Email ?? "");
            ValidateFields();
        }

        void PhoneNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhoneNumber = e.NewTextValue;
            MarkEmpty(PhoneNumberLabel, PhoneBoxView, PhoneNumber);
            ValidateFields();
        }

        void Password_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Null becomes "" here because the length check below reads Password.Length.
            Password = e.NewTextValue ?? "";
            MarkEmpty(PasswordLabel, PasswordBoxView, Password);
            // The general hint gives way to the rules that the typed password still breaks.
            MessagePasswordVerification.IsVisible = false;
            // The accepted range is 6 to 32 characters inclusive: 5 or 33 characters show the
            // message.
            MessageMinimumCharacters.IsVisible = Password.Length < 6 || Password.Length > 32;
            MessageSpecialCharacter.IsVisible = !RegexUpperSpecialCharacter.IsMatch(Password);
            MessageUpperCase.IsVisible = !RegexUpperCaseLetter.IsMatch(Password);
            MessageLowerCase.IsVisible = !RegexLowerCaseLetter.IsMatch(Password);
            MessageNumber.IsVisible = !RegexNumber.IsMatch(Password);
            ValidateFields();
        }

        void ConfirmPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            ConfirmPassword = e.NewTextValue;
            MarkEmpty(ConfirmPasswordLabel, ConfirmPasswordBoxView, ConfirmPassword);
            ValidateFields();
        }

        void MarkEmpty(Label label, BoxView line, string text)
        {
            // One chained assignment sets the same colour on the title and the underline.
            label.TextColor = line.Color = string.IsNullOrEmpty(text) ? WarningColor : InitColor;
        }

        /// <summary>
        /// Shows the real sign-up button in place of the grey one once every field passes its
        /// check, and the grey one again as soon as one fails.
        /// </summary>
        void ValidateFields()
        {
            // Null counts as empty, so two untouched password fields compare as equal.
            var passwordsMatch = string.Equals(Password ?? "", ConfirmPassword ?? "");
            // The mismatch message stays hidden until the confirm field has received text at least
            // once.
            MessagePassword.IsVisible = ConfirmPassword != null && !passwordsMatch;
            if (ConfirmPassword != null)
                ConfirmPasswordLabel.TextColor = ConfirmPasswordBoxView.Color = passwordsMatch && ConfirmPassword != "" ? InitColor : WarningColor;

            // MessageEmail and the password hints start hidden, so the Email null check and the
            // non-empty Password check stop untouched fields from passing. A match with a
            // non-empty Password also means the confirmation is non-empty.
            var valid = !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(PhoneNumber) &&
                        !MessageEmail.IsVisible && Email != null &&
                        !string.IsNullOrEmpty(Password) && !MessageMinimumCharacters.IsVisible && !MessageSpecialCharacter.IsVisible &&
                        !MessageUpperCase.IsVisible && !MessageLowerCase.IsVisible && !MessageNumber.IsVisible && passwordsMatch;
            // The two buttons are always set opposite, so exactly one shows.
            SignUpButton.IsVisible = valid;
            SignUpButtonDisable.IsVisible = !valid;
        }

        /// <summary>
        /// Assigns every field the handlers use. The confirmation overlay starts hidden and shares
        /// the root grid with the scrolling form.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            BackgroundColor = GetResource<Color>("PageBackgroundColor");

            var formLayout = new StackLayout
            {
                Padding = new Thickness(20, 0),
                Spacing = 15
            };

            // Header with logo and title
            var logoImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 90,
                WidthRequest = 90
            };
            logoImage.SetBinding(CachedImage.SourceProperty, new Binding("ClientLogoUrl"));

            var headingLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = GetResource<Style>("LabelPageHeadingStyle"),
                Text = Translate("CreateYourAccountText")
            };

            var headerGrid = new Grid();
            headerGrid.Children.Add(new StackLayout { Children = { logoImage, headingLabel } });
            formLayout.Children.Add(headerGrid);

            // First name
            FirstNameLabel = new Label
            {
                Text = Translate("FirstNameText"),
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };
            var firstNameEntry = CreateEntry("Driver.FirstName", Keyboard.Text, FirstName_TextChanged);
            FirstNameBoxView = CreateLine();
            formLayout.Children.Add(new StackLayout { Children = { FirstNameLabel, firstNameEntry, FirstNameBoxView } });

            // Last name
            LastNameLabel = new Label
            {
                Text = Translate("LastNameText"),
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };
            var lastNameEntry = CreateEntry("Driver.LastName", Keyboard.Text, LastName_TextChanged);
            LastNameBoxView = CreateLine();
            formLayout.Children.Add(new StackLayout { Children = { LastNameLabel, lastNameEntry, LastNameBoxView } });

            // Email
            EmailLabel = new Label
            {
                Text = Translate("EmailText"),
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };
            var emailEntry = CreateEntry("Driver.Email", Keyboard.Email, Email_TextChanged);
            EmailBoxView = CreateLine();
            MessageEmail = new Label
            {
                Text = "Email format is incorrect",
                IsVisible = false,
                Style = GetResource<Style>("RequiredTextStyle")
            };
            formLayout.Children.Add(new StackLayout { Children = { EmailLabel, emailEntry, EmailBoxView, MessageEmail } });

            // Phone number with calling code
            PhoneNumberLabel = new Label
            {
                Text = Translate("PhoneNumberText"),
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };

            var phoneGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };

            var callingCodeLabel = new Label { FontSize = 18 };
            callingCodeLabel.SetBinding(Label.TextProperty, "SelectedCallingCode.DialCode");
            var callingCodeTap = new TapGestureRecognizer();
            callingCodeTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenCallingCodesCommand");
            callingCodeLabel.GestureRecognizers.Add(callingCodeTap);
            phoneGrid.Children.Add(callingCodeLabel);

            var phoneEntry = CreateEntry("Driver.PhoneNumber", Keyboard.Telephone, PhoneNumber_TextChanged);
            Grid.SetColumn(phoneEntry, 1);
            phoneGrid.Children.Add(phoneEntry);

            PhoneBoxView = CreateLine();
            formLayout.Children.Add(new StackLayout { Children = { PhoneNumberLabel, phoneGrid, PhoneBoxView } });

            // Password
            PasswordLabel = new Label
            {
                Text = Translate("PasswordText"),
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };

            var passwordGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var passwordEntry = CreateEntry("Driver.Password", Keyboard.Plain, Password_TextChanged);
            passwordEntry.SetBinding(Entry.IsPasswordProperty, new Binding("IsPasswordVisible", converter: GetResource<IValueConverter>("ReverseBoolConverter")));
            passwordGrid.Children.Add(passwordEntry);
            passwordGrid.Children.Add(CreateVisibilityToggle("password.png", "IsPasswordVisible", false, "SwitchPasswordVisibilityCommand"));
            passwordGrid.Children.Add(CreateVisibilityToggle("password_signup.png", "IsPasswordVisible", true, "SwitchPasswordVisibilityCommand"));

            PasswordBoxView = CreateLine();

            MessagePasswordVerification = CreateHintLabel("Passwords must be at least 6-32 characters containing at least one uppercase letter, one lowercase letter, one number, one special character.", true, Color.Gray);
            MessageLowerCase = CreateHintLabel("Password must contain at least one lower case letter", false, Color.Red);
            MessageUpperCase = CreateHintLabel("Password must contain at least one upper case letter", false, Color.Red);
            MessageNumber = CreateHintLabel("Password must contain at least one number", false, Color.Red);
            MessageSpecialCharacter = CreateHintLabel("Password must contain at least one special character", false, Color.Red);
            MessageMinimumCharacters = CreateHintLabel("Password must be at least 6-32 characters long", false, Color.Red);

            formLayout.Children.Add(new StackLayout
            {
                Children =
                {
                    PasswordLabel,
                    passwordGrid,
                    PasswordBoxView,
                    MessagePasswordVerification,
                    MessageLowerCase,
                    MessageUpperCase,
                    MessageNumber,
                    MessageSpecialCharacter,
                    MessageMinimumCharacters
                }
            });

            // Confirm password
            ConfirmPasswordLabel = new Label
            {
                Text = "Confirm Password*",
                Style = GetResource<Style>("TitleSignUpLabelStyle")
            };

            var confirmPasswordGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var confirmPasswordEntry = CreateEntry("ConfirmPassword", Keyboard.Plain, ConfirmPassword_TextChanged);
            confirmPasswordEntry.SetBinding(Entry.IsPasswordProperty, new Binding("IsConfirmPasswordVisible", converter: GetResource<IValueConverter>("ReverseBoolConverter")));
            confirmPasswordGrid.Children.Add(confirmPasswordEntry);
            confirmPasswordGrid.Children.Add(CreateVisibilityToggle("password.png", "IsConfirmPasswordVisible", false, "SwitchConfirmPasswordVisibilityCommand"));
            confirmPasswordGrid.Children.Add(CreateVisibilityToggle("password_signup.png", "IsConfirmPasswordVisible", true, "SwitchConfirmPasswordVisibilityCommand"));

            ConfirmPasswordBoxView = CreateLine();
            MessagePassword = new Label
            {
                Text = "Passwords do not match.",
                IsVisible = false,
                Style = GetResource<Style>("RequiredTextStyle")
            };

            formLayout.Children.Add(new StackLayout { Children = { ConfirmPasswordLabel, confirmPasswordGrid, ConfirmPasswordBoxView, MessagePassword } });

            // Sign up buttons
            SignUpButton = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = Translate("SignUpButtonText"),
                Style = GetResource<Style>("GeneralButtonStyle"),
                IsVisible = false
            };
            SignUpButton.SetBinding(Button.CommandProperty, "SignUpCommand");
            formLayout.Children.Add(SignUpButton);

            SignUpButtonDisable = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = Translate("SignUpButtonText"),
                TextColor = Color.White,
                BackgroundColor = GetResource<Color>("GrayDisableButtonColor")
            };
            formLayout.Children.Add(SignUpButtonDisable);

            // Back to login
            var goBackLayout = new StackLayout();
            var goBackTap = new TapGestureRecognizer();
            goBackTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackCommand");
            goBackLayout.GestureRecognizers.Add(goBackTap);
            goBackLayout.Children.Add(new Label
            {
                Text = "Take me to Login",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center
            });
            formLayout.Children.Add(goBackLayout);

            var rootGrid = new Grid();
            rootGrid.Children.Add(new ScrollView { Content = formLayout });

            // Confirmation shown after the email is sent
            var confirmationLayout = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(20, 20, 20, 60),
                Spacing = 130,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center
            };

            var confirmationMessageLayout = new StackLayout { Spacing = 30 };
            confirmationMessageLayout.Children.Add(new Image { Source = "check" });
            confirmationMessageLayout.Children.Add(new Label
            {
                Margin = new Thickness(20, 0),
                Text = Translate("EmailSendedMessage"),
                TextColor = GetResource<Color>("BlackColor"),
                FontSize = 19,
                HorizontalTextAlignment = TextAlignment.Center
            });
            confirmationLayout.Children.Add(confirmationMessageLayout);

            confirmationLayout.Children.Add(new Button
            {
                Text = Translate("DoneButton"),
                Style = GetResource<Style>("GeneralButtonStyle"),
                VerticalOptions = LayoutOptions.End
            });

            rootGrid.Children.Add(confirmationLayout);

            Content = rootGrid;
        }

        /// <summary>
        /// The cast throws if the resource under this key is not of type T.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Resolves a translation key outside XAML, passing ProvideValue no service provider.
        /// </summary>
        private static string Translate(string key)
        {
            var extension = new TranslateExtension { Text = key };
            return (string)extension.ProvideValue(null);
        }

        private static ExtendedEntry CreateEntry(string textPath, Keyboard keyboard, EventHandler<TextChangedEventArgs> textChanged)
        {
            var entry = new ExtendedEntry
            {
                FontSize = 18,
                Keyboard = keyboard
            };
            // Two-way, so typed text also reaches this path on the binding context, alongside the
            // copy that the handler stores.
            entry.SetBinding(Entry.TextProperty, new Binding(textPath, BindingMode.TwoWay));
            entry.TextChanged += textChanged;
            entry.SetValue(ExtendedEntry.HasBorderLinesProperty, false);
            return entry;
        }

        private static BoxView CreateLine()
        {
            return new BoxView
            {
                HeightRequest = 1,
                Color = GetResource<Color>("LineColor")
            };
        }

        /// <summary>
        /// Visibility and colour are set per label: the general password hint starts shown in grey,
        /// and the rule hints start hidden in red.
        /// </summary>
        private static Label CreateHintLabel(string text, bool isVisible, Color textColor)
        {
            return new Label
            {
                Text = text,
                IsVisible = isVisible,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                TextColor = textColor
            };
        }

        private static Image CreateVisibilityToggle(string source, string visibilityPath, bool reverseVisibility, string commandPath)
        {
            var image = new Image
            {
                Source = source,
                HeightRequest = 25,
                WidthRequest = 25
            };

            // Each grid gets two toggles on the same flag, one bound directly and one through the
            // converter that also drives IsPassword on the entry.
            if (reverseVisibility)
            {
                image.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, converter: GetResource<IValueConverter>("ReverseBoolConverter")));
            }
            else
            {
                image.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            }

            // Both images of a pair sit in column 1 and overlap there.
            Grid.SetColumn(image, 1);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            image.GestureRecognizers.Add(tap);

            return image;
        }
    }
}
