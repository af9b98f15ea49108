/*
 * Tests the profile, password-change, avatar and menu screens as the seeded driver, against a
 * fresh backend per test. Profile signs in through the UI and opens My account from the menu. User
 * reads the view model behind the current page so a test can set fields directly. Some checks open
 * a second Driver on the same data folder to see what the app kept in storage.
 */
using System;
using System.IO;
using TalviTix.Core.ViewModels;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Views;
using Xamarin.Forms;
using Xunit;

namespace TalviTix.Tests
{
    public class ProfileTests : BackendTest
    {
        /// <summary>
        /// The default sign-in is the seeded account. "menu" opens the menu, and My account opens
        /// the profile.
        /// </summary>
        static Driver Profile()
        {
            var driver = new Driver().SignIn().Say("menu").Tap("My account");
            Assert.IsType<ProfilePage>(driver.Page);
            return driver;
        }

        static UserPageViewModel User(Driver driver) => (UserPageViewModel)driver.Page.BindingContext;

        [Fact]
        public void ProfileShowsTheDriverAndSavesEdits()
        {
            using var driver = Profile();
            Assert.Contains("Alex Moreno", driver.Screen);
            // The phone number is shown after its calling code.
            Assert.Contains("+1 5550100", driver.Screen);
            Assert.Contains("License state: Texas", driver.Screen);

            // The first-name entry is found by its current text, "Alex". Cancel throws away the
            // typed "Alexander".
            driver.Tap("Button: Edit").Type("Entry []: Alex", "Alexander").Tap("Button: Cancel");
            Assert.Contains("Alex Moreno", driver.Screen);

            driver.Tap("Button: Edit");
            Assert.Contains("Picker [License state]: Texas", driver.Screen);
            // Changes the license state and, through the calling-code picker, the country.
            driver.Type("Picker [License state]", "Nevada").Tap("Tap: +1").Type("Search", "fin").Tap("Finland");
            driver.Tap("Button: Save");
            Assert.Contains("ALERT TalviTix: Your account has been updated", driver.Screen);
            driver.Say("OK");
            Assert.Contains("Alexander Moreno", driver.Screen);
            Assert.Contains("+358 5550100", driver.Screen);
            Assert.Contains("License state: Nevada", driver.Screen);
            // The saved profile is shown from its own copy: a cancelled edit does not reach it.
            driver.Tap("Button: Edit").Type("Entry []: Alexander", "Zed").Tap("Button: Cancel");
            Assert.Contains("Alexander Moreno", driver.Screen);

            // A new Driver on the same folder restarts the app from stored data. The stored values
            // are checked as the state code NV and the country code FI.
            using var again = new Driver(driver.DataFolder);
            Assert.Equal(("Alexander", "NV", "FI"), (App.Resolve<ContextViewModel>().Driver.FirstName, App.Resolve<ContextViewModel>().Driver.LicenseStateCode, App.Resolve<ContextViewModel>().Driver.CountryCode));
        }

        [Fact]
        public void ProfileValidationListsEveryFailingRuleInOneAlert()
        {
            using var driver = Profile();
            var user = User(driver);
            driver.Tap("Button: Edit");
            (user.ClonedDriver.FirstName, user.ClonedDriver.LastName, user.ClonedDriver.Email, user.ClonedDriver.PhoneNumber) =
                ("Al ex", new string('m', 33), "alex@", "");
            driver.Tap("Button: Save");

            // Every failing rule appears in the one alert as a "- " line, in field order.
            Assert.Contains("ALERT TalviTix: - The field 'First name' only accepts alphanumerics" + Environment.NewLine +
                            "- The field 'Last name' only accepts maximum 32 characters" + Environment.NewLine +
                            "- The field 'Email' does not have the appropriate format, Ex: driver@mail.example" + Environment.NewLine +
                            "- The field 'Phone number' is required", driver.Screen);
            driver.Say("OK");

            // skip 1 and skip 2 pick the second and third empty entries, the new password and its
            // confirmation, so the old password stays empty.
            driver.Tap("Button: Cancel").Tap("Button: Change password").Type("Entry []", "Truck123!", 1).Type("Entry []", "Truck123!", 2).Tap("Button: Save password");
            // Even a single rule's line ends with a newline before the OK button.
            Assert.Contains("ALERT TalviTix: - Old password is required" + Environment.NewLine + " [OK]", driver.Screen);
            // The first entry is now the old password, typed equal to the new one.
            driver.Say("OK").Type("Entry []", "Truck123!").Tap("Button: Save password");
            Assert.Contains("ALERT TalviTix: - Old password and New password have to be different", driver.Screen);
        }

        [Fact]
        public void ChangePasswordChecksLiveAndTheBackendChecksTheOldOne()
        {
            using var driver = Profile();
            driver.Tap("Button: Change password");
            Assert.Contains("Entry []", driver.Screen);

            driver.Type("Entry []", "Wrong123!");
            // The old password is masked with one asterisk per character: nine for "Wrong123!".
            Assert.Contains("Entry []: *********", driver.Screen);
            // Tapping the eye image shows the typed text.
            driver.Tap("Tap image: password_signup.png");
            Assert.Contains("Entry []: Wrong123!", driver.Screen);
            driver.Type("Entry []", "abc", 1);
            Assert.Contains("Password must contain at least one upper case letter", driver.Screen);
            // A binding that clears the typed new password: the rules count it as empty.
            User(driver).Driver.Password = null;
            driver.Phone.Settle();
            Assert.Contains("Password must be at least 6-32 characters long", driver.Screen);
            driver.Type("Entry []", "Truck456!", 1).Type("Entry []", "Truck45", 2);
            Assert.Contains("Passwords do not match.", driver.Screen);
            Assert.Equal(1, driver.Count("Button: Save password"));
            driver.Type("Entry []", "Truck456!", 2);
            Assert.DoesNotContain("Passwords do not match.", driver.Screen);
            // Once the confirmation matches, its label is grey again.
            Assert.Equal(Color.Gray, driver.Label("Confirm password").TextColor);

            driver.Tap("Button: Save password");
            // The live checks pass, so the backend is what rejects the wrong old password.
            Assert.Contains("ALERT TalviTix: The old password is incorrect", driver.Screen);
            driver.Say("OK").Type("Entry []", "Truck123!").Tap("Button: Save password");
            Assert.Contains("Your account has been updated", driver.Screen);
            driver.Say("OK");

            // A fresh sign-in with the new password reaching the tickets page shows that the
            // backend stored the change.
            using var next = new Driver().SignIn(password: "Truck456!");
            Assert.IsType<TicketsPage>(next.Page);
        }

        [Fact]
        public void AvatarUploadsThePictureThePhoneHandsOver()
        {
            // A small non-empty file serves as the picture.
            var picture = Path.GetTempFileName();
            File.WriteAllBytes(picture, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });
            try
            {
                using var driver = Profile();
                var before = User(driver).Driver.Avatar;

                // The test names this variable as the way the phone is told which file to hand
                // over as the picture.
                Environment.SetEnvironmentVariable("TALVITIX_PICTURE", picture);
                driver.Tap("Change photo");
                Assert.Contains("ACTION SHEET TalviTix: [Choose photo] [Take photo] [Cancel]", driver.Screen);
                driver.Say("Choose photo");
                Assert.Contains("Your avatar has been updated", driver.Screen);
                driver.Say("OK");
                // The uploaded avatar gets a backend URL, and the shared context gets the same
                // value.
                Assert.StartsWith("http://localhost:5080/api/drivers/driver-1/avatar?id=", User(driver).Driver.Avatar);
                Assert.Equal(User(driver).Driver.Avatar, App.Resolve<ContextViewModel>().Driver.Avatar);
                // "menu" opens the menu to check the image and is then said again to close it.
                driver.Say("menu");
                Assert.Contains("Image: http://localhost:5080/api/drivers/driver-1/avatar", driver.Screen);
                driver.Say("menu");

                // An empty picture is refused by the backend: the old avatar comes back.
                var uploaded = User(driver).Driver.Avatar;
                // An empty file makes the upload fail. The displayed avatar must stay the earlier
                // upload, which itself differs from the seeded one.
                File.WriteAllBytes(picture, new byte[0]);
                driver.Tap("Change photo").Say("Take photo");
                Assert.Contains("We got problems uploading avatar, please try again", driver.Screen);
                driver.Say("OK");
                Assert.Equal(uploaded, User(driver).Driver.Avatar);
                Assert.NotEqual(before, uploaded);
            }
            finally
            {
                // The variable is cleared and the file deleted even when an assertion fails.
                Environment.SetEnvironmentVariable("TALVITIX_PICTURE", null);
                File.Delete(picture);
            }
        }

        [Fact]
        public void MenuOpensTheProfileAndTicketsAndSignsOut()
        {
            using var driver = new Driver().SignIn().Say("menu");
            Assert.Contains("Alex Moreno", driver.Screen);

            driver.Tap("My account");
            Assert.IsType<ProfilePage>(driver.Page);
            driver.Say("menu").Tap("My tickets");
            Assert.IsType<TicketsPage>(driver.Page);

            driver.Say("menu").Tap("Sign out");
            Assert.IsType<SignInPage>(driver.Page);
            // Signing out removes the DriverId file and leaves secure storage as an empty JSON
            // object.
            Assert.False(File.Exists(Path.Combine(driver.DataFolder, "DriverId")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(driver.DataFolder, "secure-storage.json")));

            using var again = new Driver(driver.DataFolder);
            // A restart on the same folder then opens on sign-in.
            Assert.IsType<SignInPage>(again.Page);
        }
    }
}
