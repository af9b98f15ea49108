using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Infrastructure.Services;
using TalviTix.Services;
using Xunit;

namespace TalviTix.Tests
{
    [Collection("app")]
    public class ServiceRuleTests
    {
        class Network : INetworkService
        {
            public bool IsNetworkAvailable { get; set; } = true;
        }

        class Dialogs : IDialogService
        {
            public List<string> Messages = new List<string>();
            public Task DisplayAlertAsync(string title, string message, string cancelButton = "OK") { Messages.Add(message); return Task.CompletedTask; }
            public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton = "Cancel") => Task.FromResult(true);
            public void ShowProgress(string message = "") { }
            public void HideProgress() { }
            public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) => Task.FromResult(cancelButton);
            public Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons) => Task.CompletedTask;
        }

        class Metrics : IMetricsService
        {
            public List<Exception> Tracked = new List<Exception>();
            public void TrackException(Exception exception) => Tracked.Add(exception);
        }

        [Fact]
        public async Task TokenIsCachedUntilItExpiresThenRefreshedOrReportedOffline()
        {
            Environment.SetEnvironmentVariable("TALVITIX_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talvitix-test-" + Guid.NewGuid().ToString("N")));
            var resources = new ResourcesService();
            var storage = new SecureStorageService();
            var network = new Network();
            var http = new HttpClientService(storage, resources, network, new EventAggregator(), new FileService(), new Metrics(), new JsonService());
            var signIn = await new JsonService().GetSerializedResponse<Token>(await http.RequestPasswordTokenAsync("alex@driver.example", "Truck123!"));
            await storage.SetAsync(signIn, "DriverToken");

            resources.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddMinutes(10));
            var cached = await http.RefreshToken();
            Assert.Equal(signIn.Access_token, cached.Data.Access_token);

            resources.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddSeconds(10));
            network.IsNetworkAvailable = false;
            Assert.Equal(HttpStatusCode.RequestTimeout, (await http.RefreshToken()).HttpResponse.StatusCode);

            network.IsNetworkAvailable = true;
            var renewed = await http.RefreshToken();
            Assert.NotEqual(signIn.Access_token, renewed.Data.Access_token);
            Assert.Equal(renewed.Data.Access_token, (await storage.GetAsync<Token>("DriverToken")).Access_token);
            Assert.True(resources.GetValueOrDefault("ExpirationTime", DateTime.MinValue) > DateTime.UtcNow.AddMinutes(50));

            // The old refresh token was used up by the renewal: a second use is refused.
            await storage.SetAsync(signIn, "DriverToken");
            resources.AddOrUpdateValue("ExpirationTime", DateTime.MinValue);
            var refused = await http.RefreshToken();
            Assert.Null(refused.Data);
            Assert.Equal(HttpStatusCode.BadRequest, refused.HttpResponse.StatusCode);
        }

        [Theory]
        [InlineData(HttpStatusCode.InternalServerError, "Shipment not found.", "Shipment not found.", 0)]
        [InlineData(HttpStatusCode.InternalServerError, null, "The server could not complete the request, please try again later", 0)]
        [InlineData(HttpStatusCode.NotFound, null, "Something went wrong, please try again", 1)]
        public async Task ErrorMessagesFollowTheStatusAndTheBackendsMessage(HttpStatusCode status, string message, string shown, int tracked)
        {
            var dialogs = new Dialogs();
            var metrics = new Metrics();
            var response = new ResponseBase
            {
                HttpResponse = new HttpResponseMessage(status) { Content = new StringContent("body") },
                CustomError = message == null ? null : new CustomError { Message = message }
            };

            await MessageHelper.ShowErrorMessage(response, dialogs, new ResourcesService(), metrics);

            Assert.Equal(new[] { shown }, dialogs.Messages);
            Assert.Equal(tracked, metrics.Tracked.Count);
        }
    }
}
