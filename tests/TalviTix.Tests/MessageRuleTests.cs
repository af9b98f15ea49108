/*
 * Checks how MessageHelper.ShowErrorMessage turns a failed response into an alert and whether it
 * reports the failure. Small fakes capture the alert messages and the tracked exceptions, so the
 * test reads exactly what was shown and what was recorded. The cases cover a 500 response with and
 * without a backend message, and a 404 response without one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Prism.Services;
using TalviTix.Core.Helpers;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using TalviTix.Infrastructure.Services;
using Xunit;

namespace TalviTix.Tests
{
    public class MessageRuleTests
    {
        /// <summary>
        /// Records only the messages of single-button alerts. Two-button alerts answer true, and
        /// action sheets choose cancel.
        /// </summary>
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

        /// <summary>
        /// 500 with a backend message: that message is shown and nothing is tracked. 500 without a
        /// message: the server text is shown. 404 without a message: the generic text is shown and
        /// one exception is tracked.
        /// </summary>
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

            // Exactly one alert, with exactly this message.
            Assert.Equal(new[] { shown }, dialogs.Messages);
            Assert.Equal(tracked, metrics.Tracked.Count);
        }
    }
}
