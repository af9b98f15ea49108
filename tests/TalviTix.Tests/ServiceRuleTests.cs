/*
 * Exercises RefreshToken on the HTTP service against one stored driver token. A real password
 * sign-in seeds secure storage. The test then moves the stored ExpirationTime and flips a stub
 * network to reach each branch in turn. The resources service and secure storage are state shared
 * between the test and the service, so each step sets them before calling RefreshToken. The steps
 * must run in this order: the renewal uses up the original refresh token, which the last step then
 * reuses.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Prism.Events;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Infrastructure.Services;
using TalviTix.Services;
using Xunit;

namespace TalviTix.Tests
{
    public class ServiceRuleTests : BackendTest
    {
        /// <summary>
        /// Stub network whose availability the test flips between calls; it starts online.
        /// </summary>
        class Network : INetworkService
        {
            public bool IsNetworkAvailable { get; set; } = true;
        }

        [Fact]
        public async Task TokenIsCachedUntilItExpiresThenRefreshedOrReportedOffline()
        {
            // A new GUID in the path makes this value differ on every run, and it is set before
            // any service below is created.
            Environment.SetEnvironmentVariable("TALVITIX_DATA", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talvitix-test-" + Guid.NewGuid().ToString("N")));
            var resources = new ResourcesService();
            var storage = new SecureStorageService();
            var network = new Network();
            var http = new HttpClientService(storage, resources, network, new EventAggregator(), new FileService(), new MetricsService(), new JsonService());
            // The token from this sign-in is the baseline that later refreshes are compared
            // against.
            var signIn = await new JsonService().GetSerializedResponse<Token>(await http.RequestPasswordTokenAsync("alex@driver.example", "Truck123!"));
            await storage.SetAsync(signIn, "DriverToken");

            // With ten minutes left, RefreshToken returns the stored access token unchanged.
            resources.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddMinutes(10));
            var cached = await http.RefreshToken();
            Assert.Equal(signIn.Access_token, cached.Data.Access_token);

            // With ten seconds left, a renewal is due, so with the network off the result carries
            // a RequestTimeout status.
            resources.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddSeconds(10));
            network.IsNetworkAvailable = false;
            Assert.Equal(HttpStatusCode.RequestTimeout, (await http.RefreshToken()).HttpResponse.StatusCode);

            network.IsNetworkAvailable = true;
            // With the same expiry and the network back, a new access token is written over
            // DriverToken and ExpirationTime moves more than 50 minutes ahead.
            var renewed = await http.RefreshToken();
            Assert.NotEqual(signIn.Access_token, renewed.Data.Access_token);
            Assert.Equal(renewed.Data.Access_token, (await storage.GetAsync<Token>("DriverToken")).Access_token);
            Assert.True(resources.GetValueOrDefault("ExpirationTime", DateTime.MinValue) > DateTime.UtcNow.AddMinutes(50));

            // The old refresh token was used up by the renewal: a second use is refused.
            await storage.SetAsync(signIn, "DriverToken");
            // DateTime.MinValue forces a renewal with the spent refresh token; the result has null
            // Data and a BadRequest status.
            resources.AddOrUpdateValue("ExpirationTime", DateTime.MinValue);
            var refused = await http.RefreshToken();
            Assert.Null(refused.Data);
            Assert.Equal(HttpStatusCode.BadRequest, refused.HttpResponse.StatusCode);
        }
    }
}
