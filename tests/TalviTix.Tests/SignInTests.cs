/*
 * Runs the app through the Driver harness against the backend to check the start-up route and the
 * sign-in form. The first test reuses one data folder across three app starts. A fresh start loads
 * the client and lands on sign-in; a restart after signing in opens the tickets inside the master
 * page; a restart without the secure storage file falls back to sign-in. The second test walks the
 * form's alerts, then signs in and checks the stored token, expiry and DriverId file. The third
 * follows the two links off the sign-in page.
 */
using System;
using System.IO;
using TalviTix.Core.Interfaces;
using TalviTix.Core.ViewModels.Domain;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Views;
using Xamarin.Forms;
using Xunit;

namespace TalviTix.Tests
{
    public class SignInTests : BackendTest
    {
        [Fact]
        public void StartLoadsTheClientThenSignsInOrSkipsSignIn()
        {
            // Kept so that later Driver instances restart the app over the same saved state.
            string folder;
            using (var driver = new Driver())
            {
                folder = driver.DataFolder;
                Assert.IsType<SignInPage>(driver.Page);
                Assert.Equal(Color.FromHex("#1E6FD9"), Application.Current.Resources["PrimaryColor"]);
                var client = App.Resolve<ContextViewModel>().Client;
                Assert.Equal(("talvitix-demo", "Demo Logistics"), (client.Id, client.Name));
                Assert.Contains("logo.svg", driver.Screen);
                driver.SignIn();
            }

            // On the second start the saved session skips sign-in, and the context already holds
            // the driver's profile.
            using (var again = new Driver(folder))
            {
                Assert.IsType<TicketsPage>(again.Page);
                Assert.IsType<MasterPage>(Application.Current.MainPage);
                Assert.Equal("Alex", App.Resolve<ContextViewModel>().Driver.FirstName);
            }

            // A saved driver whose session the backend does not know goes back to sign-in.
            File.Delete(Path.Combine(folder, "secure-storage.json"));
            using (var unknown = new Driver(folder))
                Assert.IsType<SignInPage>(unknown.Page);
        }

        [Fact]
        public void SignInChecksTheFieldsAndTheCredentialsThenOpensTheTickets()
        {
            using var driver = new Driver();

            // Each missing or wrong input raises one alert that must be dismissed with OK before
            // going on. The email is checked before the password, and the credentials only once
            // both fields are filled.
            driver.Tap("Button: Sign in");
            Assert.Contains("ALERT TalviTix: Please enter your email", driver.Screen);
            driver.Say("OK").Type("Entry [Email]", "alex@driver.example").Tap("Button: Sign in");
            Assert.Contains("Please enter your password", driver.Screen);
            driver.Say("OK").Type("Entry [Password]", "wrong").Tap("Button: Sign in");
            Assert.Contains("Email or Password Incorrect", driver.Screen);
            driver.Say("OK");

            // East of UTC the stored expiry must still read as UTC, as RefreshToken compares it.
            driver.EastOfUtc(() =>
            {
                // The 50 to 61 minute window around UtcNow would be missed by an expiry stored in
                // local time, which reads later than UTC east of it.
                driver.SignIn();
                Assert.InRange(App.Resolve<IResourcesService>().GetValueOrDefault("ExpirationTime", DateTime.MinValue), DateTime.UtcNow.AddMinutes(50), DateTime.UtcNow.AddMinutes(61));
            });

            Assert.IsType<TicketsPage>(driver.Page);
            Assert.Contains("Ticket: T-1007", driver.Screen);
            // Signing in also leaves a DriverId file in the data folder and a DriverToken whose
            // DriverId is the backend's driver.
            Assert.True(File.Exists(Path.Combine(driver.DataFolder, "DriverId")));
            var token = App.Resolve<ISecureStorageService>().GetAsync<Token>("DriverToken").Result;
            Assert.Equal("driver-1", token.DriverId);
        }

        [Fact]
        public void SignInPageOpensRecoverPasswordAndSignUp()
        {
            using var driver = new Driver();

            // Going back from password recovery returns to sign-in, where the sign-up link is then
            // tapped.
            driver.Tap("Forgot password?");
            Assert.IsType<RecoverPasswordPage>(driver.Page);
            driver.Say("back").Tap("Sign up");
            Assert.IsType<SignUpPage>(driver.Page);
        }
    }
}
