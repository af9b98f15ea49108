/*
 * Turns a failed API response into an alert titled with the ApplicationName resource. For HTTP
 * 500, the alert shows the server's custom error message when one is present, and otherwise a
 * generic server error text. Any other status gets a generic unknown-error text, and the raw
 * response body is reported to metrics as an exception. The generic and non-generic overloads take
 * identical steps and differ only in the response type they accept.
 */
using System.Net;
using System.Threading.Tasks;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Core.Helpers
{
    public class MessageHelper
    {
        /// <summary>
        /// Requires a non-null HttpResponse, since its status is read unconditionally; the dialog
        /// is awaited before the body is read, so metrics tracking happens only after the alert
        /// task completes.
        /// </summary>
        internal static async Task ShowErrorMessage<T>(ResponseBase<T> response, IDialogService dialogService, IResourcesService resourcesService, IMetricsService metricsService)
        {
            if (response.HttpResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                // A CustomError whose Message is null or empty falls back to the
                // ServerErrorMessage resource text.
                if (response.CustomError == null || string.IsNullOrEmpty(response.CustomError.Message))
                {
                    await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                        resourcesService.GetResource("ServerErrorMessage"), "OK");
                }
                else
                {
                    await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                        response.CustomError.Message, "OK");
                }
            }
            else
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                    resourcesService.GetResource("UnknownErrorMessage"), "OK");
                // Every non-500 status, including 4xx codes, ends here; the body is read as text
                // and wrapped in a new Exception so that metrics can record it.
                metricsService.TrackException(new System.Exception(await response.HttpResponse.Content.ReadAsStringAsync()));
            }
        }

        /// <summary>
        /// Same steps as the generic overload, for a response type that carries no payload type
        /// parameter.
        /// </summary>
        internal static async Task ShowErrorMessage(ResponseBase response, IDialogService dialogService, IResourcesService resourcesService, IMetricsService metricsService)
        {
            if (response.HttpResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                if (response.CustomError == null || string.IsNullOrEmpty(response.CustomError.Message))
                {
                    await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                        resourcesService.GetResource("ServerErrorMessage"), "OK");
                }
                else
                {
                    await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                        response.CustomError.Message, "OK");
                }
            }
            else
            {
                await dialogService.DisplayAlertAsync(resourcesService.GetResource("ApplicationName"),
                    resourcesService.GetResource("UnknownErrorMessage"), "OK");
                metricsService.TrackException(new System.Exception(await response.HttpResponse.Content.ReadAsStringAsync()));
            }
        }
    }
}
