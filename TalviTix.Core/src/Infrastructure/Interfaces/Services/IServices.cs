/*
 * Declares the platform services the core depends on: strings, settings and preferences, JSON
 * files, crash reporting, network state, JSON reading of HTTP bodies, opening URIs, runtime
 * permissions and the HTTP client. Repositories call IHttpClientService for the raw response and
 * IJsonService to parse it, while IResourcesService supplies the API base address.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TalviTix.Infrastructure.Models.Responses;

namespace TalviTix.Infrastructure.Interfaces.Services
{
    public interface IResourcesService
    {
        string GetResource(string key);
        string GetSetting(string key);
        /// <summary>
        /// In ResourcesService both methods go through the phone's preferences as JSON text, so T
        /// must survive a JSON round trip; defaultValue comes back only for a key that was never
        /// set.
        /// </summary>
        void AddOrUpdateValue<T>(string key, T value);
        T GetValueOrDefault<T>(string key, T defaultValue);
    }

    public interface IFileService
    {
        Task<bool> FileExists(string fileName);
        Task SaveFile<T>(string fileName, T content);
        Task<T> LoadFile<T>(string fileName);
        /// <summary>
        /// In FileService, folder falls back to the app data directory; only DeleteFile takes it,
        /// so the other three always work in that directory.
        /// </summary>
        Task DeleteFile(string fileName, string folder = null);
    }

    public interface IMetricsService
    {
        void TrackException(Exception exception);
    }

    public interface INetworkService
    {
        bool IsNetworkAvailable { get; }
    }

    public interface IJsonService
    {
        /// <summary>
        /// In JsonService a blank body gives default(T) and malformed JSON throws Newtonsoft's
        /// exception; RepositoryBase catches that exception only when it reads an error body.
        /// </summary>
        Task<T> GetSerializedResponse<T>(HttpResponseMessage response);
    }

    public interface IDeviceService
    {
        void OpenUri(Uri uri);
    }

    public interface IPermissionsService
    {
        /// <summary>
        /// The Request methods hand their outcome to the callback, while the Check methods return
        /// it from the task.
        /// </summary>
        Task RequestLocationPermission(Action<bool> permissionGranted);
        Task<bool> CheckLocationPermissionStatus();
        Task RequestCallPermission(Action<bool> permissionGranted);
        Task RequestStoragePermission(Action<bool> permissionGranted);
        Task<bool> CheckStoragePermissionsStatus();
        Task RequestCameraPermission(Action<bool> permissionGranted);
        Task<bool> CheckCameraPermissionsStatus();
        void OpenAppSettings();
    }

    public interface IHttpClientService
    {
        /// <summary>
        /// hasToken is true on every repository call except sign-up, password recovery, client
        /// settings and the two setting lists; only GetAsync can also take an explicit
        /// authorizationToken.
        /// </summary>
        Task<HttpResponseMessage> GetAsync(string serviceUrl, bool hasToken, string authorizationToken = null, Dictionary<string, string> headers = null);
        Task<HttpResponseMessage> PostAsync<TRequest>(string serviceUrl, TRequest request, bool hasToken, Dictionary<string, string> headers = null);
        Task<HttpResponseMessage> PutAsync<TRequest>(string serviceUrl, TRequest request, bool hasToken, Dictionary<string, string> headers = null);
        Task<HttpResponseMessage> DeleteAsync(string serviceUrl, bool hasToken, Dictionary<string, string> headers = null);
        Task<HttpResponseMessage> RequestPasswordTokenAsync(string userEmail, string userPassword);
        Task<ResponseBase<Token>> RefreshToken();
        /// <summary>
        /// fileName and name label the multipart part; DriverRepository sends avatar.jpg under the
        /// field name file.
        /// </summary>
        Task<HttpResponseMessage> PostMultiPartAsync(string serviceUrl, HttpContent multipart, string fileName = null, string name = null, bool hasToken = false, Dictionary<string, string> headers = null);
    }
}
