/*
 * Gives every repository its shared services and two readers that turn an HttpResponseMessage into
 * a ResponseBase, one with typed Data and one without. A success status (2xx) leads to JSON
 * parsing of the body. Any other status leaves Data default, and the backend's error is read only
 * when the status is 500.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Infrastructure.Repositories
{
    /// <summary>
    /// Turns the backend's HTTP answers into ResponseBase: the body into Data on success, the
    /// error the backend describes into CustomError on a server error.
    /// </summary>
    public abstract class RepositoryBase
    {
        protected readonly IHttpClientService HttpClientService;
        protected readonly IJsonService JsonService;
        protected readonly IResourcesService ResourcesService;

        protected RepositoryBase(IHttpClientService httpClientService, IJsonService jsonService, IResourcesService resourcesService)
        {
            HttpClientService = httpClientService;
            JsonService = jsonService;
            ResourcesService = resourcesService;
        }

        /// <summary>
        /// ApiUri comes from settings.json through ResourcesService, which parses that file once
        /// and then serves every call from memory.
        /// </summary>
        protected string Url(string path) => ResourcesService.GetSetting("ApiUri") + path;

        protected async Task<ResponseBase<T>> Read<T>(HttpResponseMessage httpResponse)
        {
            var response = new ResponseBase<T> { HttpResponse = httpResponse };
            // If a success body fails to parse, the exception is not caught here and reaches the
            // caller.
            if (httpResponse.IsSuccessStatusCode)
                response.Data = await JsonService.GetSerializedResponse<T>(httpResponse);
            else
                response.CustomError = await ReadError(httpResponse);
            return response;
        }

        protected async Task<ResponseBase> Read(HttpResponseMessage httpResponse)
        {
            return new ResponseBase
            {
                HttpResponse = httpResponse,
                CustomError = httpResponse.IsSuccessStatusCode ? null : await ReadError(httpResponse)
            };
        }

        async Task<CustomError> ReadError(HttpResponseMessage httpResponse)
        {
            // Only a 500 body is read as CustomError; any other failure, such as 401, gives null,
            // leaving HttpResponse.StatusCode as the only sign of what went wrong.
            if (httpResponse.StatusCode != HttpStatusCode.InternalServerError)
                return null;
            try
            {
                return await JsonService.GetSerializedResponse<CustomError>(httpResponse);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }
}
