using System;
using System.Linq;
using Prism.Events;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Views;
using Xamarin.Forms;
using Xunit;

namespace TalviTix.Tests
{
    public class AccountTests : BackendTest
    {
        [Fact]
        public void SignUpChecksTheFieldsLiveCreatesTheDriverAndSignsIn()
        {
            using var driver = new Driver();
            driver.Tap("Sign up");
            // Picks the field-th screen item whose text starts with "Entry", turns its 0-based
            // position into the phone's 1-based item number and sends "number text". For example,
            // if the third entry is item index 7, Type(2, "sam@") sends "8 sam@".
            void Type(int field, string text) =>
                driver.Say($"{driver.Phone.Items.Select((item, i) => (item, i)).Where(x => x.item.Text.StartsWith("Entry")).ElementAt(field).i + 1} {text}");

            Type(0, "Sam");
            // Emptying a field that has already been typed in turns its label red; refilling it
            // turns the label grey again.
            Type(0, "");
            Assert.Equal(Color.Red, driver.Label("First name*").TextColor);
            Type(0, "Sam");
            Assert.Equal(Color.Gray, driver.Label("First name*").TextColor);
            Type(1, "Lee");
            Type(2, "sam@");
            Assert.Contains("Email format is incorrect", driver.Screen);
            Type(2, "sam.lee@driver.example");
            Assert.DoesNotContain("Email format is incorrect", driver.Screen);
            Type(3, "5550111");
            Type(4, "abcdef");
            Assert.Contains("Password must contain at least one upper case letter", driver.Screen);
            Assert.Contains("Password must contain at least one number", driver.Screen);
            // "abcdef" has six characters, which meets the length rule, so only the upper-case and
            // digit rules are shown.
            Assert.DoesNotContain("Password must be at least 6-32 characters long", driver.Screen);
            Type(4, "Abcdef1!");
            Assert.DoesNotContain("Password must contain", driver.Screen);
            // The confirmation lacks the trailing "!", so it differs from the password.
            Type(5, "Abcdef1");
            Assert.Contains("Passwords do not match.", driver.Screen);

            // Only the grey button shows until every field passes: it does nothing.
            driver.Tap("Button: Sign up");
            // With a field still failing, the tap raises no alert at all.
            Assert.DoesNotContain("ALERT", driver.Screen);

            Type(5, "Abcdef1!");
            // East of UTC the stored expiry must still read as UTC, as RefreshToken compares it.
            driver.EastOfUtc(() =>
            {
                driver.Tap("Button: Sign up");
                Assert.Contains("Your account has been registered with success", driver.Screen);
                driver.Say("OK");
                // The expiry must lie 50 to 61 minutes after the current UTC time. If it were
                // stored as Tokyo local time it would be about nine hours later and outside this
                // range.
                Assert.InRange(App.Resolve<IResourcesService>().GetValueOrDefault("ExpirationTime", DateTime.MinValue), DateTime.UtcNow.AddMinutes(50), DateTime.UtcNow.AddMinutes(61));
            });

            // Dismissing the success alert leaves the new driver signed in on the profile page.
            Assert.IsType<ProfilePage>(driver.Page);
            Assert.Contains("Sam Lee", driver.Screen);
            Assert.Contains("sam.lee@driver.example", driver.Screen);

            // The same email again: the backend's message.
            using var second = new Driver();
            second.Tap("Sign up");
            // The fields are set on the view model directly, so the live UI checks are skipped and
            // only the backend's duplicate-email check can fail.
            var signUp = (SignUpPageViewModel)second.Page.BindingContext;
            (signUp.Driver.FirstName, signUp.Driver.LastName, signUp.Driver.Email, signUp.Driver.PhoneNumber, signUp.Driver.Password, signUp.ConfirmPassword) =
                ("Sam", "Lee", "sam.lee@driver.example", "5550111", "Abcdef1!", "Abcdef1!");
            signUp.SignUpCommand.Execute();
            second.Phone.Settle();
            Assert.Contains("The email is already registered", second.Screen);
        }

        [Fact]
        public void SignUpValidationAlertsOneRuleAtATime()
        {
            using var driver = new Driver();
            driver.Tap("Sign up");
            var signUp = (SignUpPageViewModel)driver.Page.BindingContext;

            void Expect(string alert)
            {
                // Runs the command, lets the resulting work finish, checks for the exact alert
                // with its single OK button, then dismisses it. Each step below fixes only the
                // rule that failed last, so the next alert shows the next rule in the order the
                // command checks them.
                signUp.SignUpCommand.Execute();
                driver.Phone.Settle();
                Assert.Contains($"ALERT TalviTix: {alert} [OK]", driver.Screen);
                driver.Say("OK");
            }

            Expect("The field 'First name' cannot be empty");
            signUp.Driver.FirstName = "Sam Lee";
            Expect("The field 'First name' only accepts alphanumerics");
            // 33 characters, one over the 32-character limit.
            signUp.Driver.FirstName = new string('a', 33);
            Expect("The field 'First name' only accepts maximum 32 characters");
            (signUp.Driver.FirstName, signUp.Driver.LastName, signUp.Driver.Email) = ("Sam", "Lee", "sam@driver");
            Expect("Email field does not have the appropriate format, ex: valvovia@mail.example");
            signUp.Driver.Email = "sam@driver.example";
            signUp.SelectedCallingCode = null;
            Expect("Calling code is required");
            signUp.SelectedCallingCode = new CallingCodeViewModel(new EventAggregator()) { Code = "US" };
            // 16 digits, one over the 15-character limit.
            signUp.Driver.PhoneNumber = new string('5', 16);
            Expect("The field 'Phone number' only accepts maximum 15 characters");
            signUp.Driver.PhoneNumber = "555";
            Expect("Password field cannot be empty");
            (signUp.Driver.Password, signUp.ConfirmPassword) = ("Abcdef1!", "Abcdef1");
            Expect("Passwords do not match.");
        }

        [Fact]
        public void CallingCodePickerGroupsSearchesAndReturnsTheChoice()
        {
            using var driver = new Driver();
            // The sign-up page starts with +1 as its calling code, and tapping it opens the
            // picker.
            driver.Tap("Sign up").Tap("Tap: +1");

            Assert.IsType<CallingCodesPage>(driver.Page);
            Assert.Contains("== C", driver.Screen);
            Assert.Contains("Tap: Canada +1", driver.Screen);
            driver.Type("Search", "FIN");
            // The items after the first three are only Finland's group header and its row. The
            // filter ignores case, since "fin" finds Finland again below.
            Assert.Equal(new[] { "== F", "Tap: Finland +358" }, driver.Phone.Items.Skip(3).Select(i => i.Text));
            driver.Type("Search", "");
            Assert.Contains("Tap: Germany +49", driver.Screen);

            // Closing the picker without choosing keeps the previous code.
            driver.Tap("Toolbar: Close");
            Assert.IsType<SignUpPage>(driver.Page);
            Assert.Contains("Tap: +1", driver.Screen);

            driver.Tap("Tap: +1").Type("Search", "fin").Tap("Finland");
            Assert.IsType<SignUpPage>(driver.Page);
            Assert.Contains("Tap: +358", driver.Screen);

            // Typing before the codes have loaded finds nothing (and breaks nothing).
            var loading = new CallingCodesPageViewModel(null, null, null, null, null, null, null) { SearchText = "fin" };
            Assert.Empty(loading.CallingCodeGroups);
        }

        [Fact]
        public void RecoverPasswordSendsOnlyAValidKnownEmail()
        {
            using var driver = new Driver();
            // "alex@driver" has no dot after the @ part, so the live format check fails and Send
            // raises no alert.
            driver.Tap("Forgot password?").Type("Entry [Email]", "alex@driver");

            Assert.Contains("Email format is incorrect", driver.Screen);
            driver.Tap("Button: Send");
            Assert.DoesNotContain("ALERT", driver.Screen);

            // A well-formed but unknown email reaches the backend, whose refusal is shown while
            // the page stays open.
            driver.Type("Entry [Email]", "nobody@driver.example").Tap("Button: Send");
            Assert.Contains("ALERT TalviTix: There is no account with that email", driver.Screen);
            driver.Say("OK");
            Assert.IsType<RecoverPasswordPage>(driver.Page);

            // The seeded account's email succeeds, and dismissing the alert returns to sign-in.
            driver.Type("Entry [Email]", "alex@driver.example").Tap("Button: Send");
            Assert.Contains("Password recovery link sent successfully", driver.Screen);
            driver.Say("OK");
            Assert.IsType<SignInPage>(driver.Page);
        }
    }
}
