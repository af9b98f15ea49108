/*
 * Sends the app's HTTP requests and keeps its OAuth access token current. Every request method
 * builds a fresh HttpClient and adds the caller's headers. When a token is asked for, the method
 * calls AddOAuthPassword, which gets a token from RefreshToken and sets a Bearer Authorization
 * header. RefreshToken returns the token kept in secure storage under "DriverToken" while the
 * expiry saved under "ExpirationTime" is more than 30 seconds away. Otherwise it uses the stored
 * refresh token to get a new token and saves both. RequestPasswordTokenAsync requests a token with
 * email and password but stores nothing itself.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using Prism.Events;
using TalviTix.Core.Interfaces;
using TalviTix.Infrastructure.Interfaces.Services;
using TalviTix.Infrastructure.Models.Responses;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace TalviTix.Services
{
    public class HttpClientService : IHttpClientService
    {
        /// <summary>
        /// Holds the token under the "DriverToken" key; RefreshToken reads it and rewrites it after
        /// each successful refresh.
        /// </summary>
        private readonly ISecureStorageService secureStorageService;
        /// <summary>
        /// Supplies the endpoint and client settings, and keeps the token's expiry time under
        /// "ExpirationTime".
        /// </summary>
        private readonly IResourcesService resourcesService;
        /// <summary>
        /// Consulted only when a refresh is due; without internet access RefreshToken answers with
        /// RequestTimeout.
        /// </summary>
        private readonly INetworkService networkService;
        private readonly IEventAggregator eventAggregator;
        private readonly IFileService fileService;
        /// <summary>
        /// Receives the exceptions caught in RefreshToken.
        /// </summary>
        private readonly IMetricsService metricsService;
        /// <summary>
        /// Parses the body of a successful refresh into a Token.
        /// </summary>
        private readonly IJsonService jsonService;

        public HttpClientService(ISecureStorageService secureStorageService,
            IResourcesService resourcesService,
            INetworkService networkService,
            IEventAggregator eventAggregator,
            IFileService fileService,
            IMetricsService metricsService,
            IJsonService jsonService)
        {
            this.secureStorageService = secureStorageService;
            this.resourcesService = resourcesService;
            this.networkService = networkService;
            this.eventAggregator = eventAggregator;
            this.fileService = fileService;
            this.metricsService = metricsService;
            this.jsonService = jsonService;
        }

        /// <summary>
        /// Headers added to DefaultRequestHeaders apply only to this request, because the client is
        /// disposed afterwards, and the handler is disposed with it. Content headers such as
        /// Content-Type aren't accepted by this collection and make Add throw.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> GetAsync(string serviceUrl, bool hasToken, string authorizationToken = null, Dictionary<string, string> headers = null)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        Client.DefaultRequestHeaders.Add(h.Key, h.Value);
                    }
                }
               
                // If getting a token fails, AddOAuthPassword adds no header and the request is
                // still sent, so the server sees an unauthenticated request and the caller gets
                // its response.
                if (hasToken)
                {
                    await AddOAuthPassword(Client);
                }

                // GetAsync buffers the whole body before it completes, so the returned response
                // stays readable after the client is disposed.
                return await Client.GetAsync(serviceUrl);
            }
        }

        public async System.Threading.Tasks.Task<HttpResponseMessage> PostAsync<TRequest>(string serviceUrl, TRequest request, bool hasToken, Dictionary<string, string> headers = null)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        Client.DefaultRequestHeaders.Add(h.Key, h.Value);
                    }
                }

                if (hasToken)
                {
                    await AddOAuthPassword(Client);
                }

                // Form content is posted as given. Any other request object is serialized with
                // Newtonsoft.Json and sent as UTF-8 application/json: an object with Id = 5
                // becomes {"Id":5}, and the string abc is sent as the quoted JSON string "abc".
                if (request is FormUrlEncodedContent formRequest)
                {
                    return await Client.PostAsync(serviceUrl, formRequest);
                }
                else
                {
                    var jsonBody = JsonConvert.SerializeObject(request);
                    return await Client.PostAsync(serviceUrl, new StringContent(jsonBody, Encoding.UTF8, "application/json"));
                }
            }
        }
        
        public async System.Threading.Tasks.Task<HttpResponseMessage> RequestPasswordTokenAsync(string userEmail, string userPassword)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                // The token endpoint is the SecurityApiUri setting followed directly by
                // LoginEndPoint, so any slash between them must come from the settings.
                var address = string.Format(resourcesService.GetSetting("SecurityApiUri") + resourcesService.GetSetting("LoginEndPoint"));
                var clientId = resourcesService.GetSetting("ClientId").ToString();
                var clientSecret = resourcesService.GetSetting("ClientSecret").ToString();

                // Sends an OAuth password grant through IdentityModel's extension method; the
                // offline_access scope is what asks the server for the refresh token that
                // RefreshToken later relies on.
                var tokenResult = await Client.RequestPasswordTokenAsync(new PasswordTokenRequest
                {
                    Address = address,
                    GrantType = "password",
                    Scope = "valvoviaApi offline_access",
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    UserName = userEmail,
                    Password = userPassword
                });

                // Only the raw HTTP response comes back and nothing is parsed or stored here, so
                // RefreshToken works only after the token has been saved under "DriverToken" and
                // its expiry under "ExpirationTime".
                return tokenResult.HttpResponse;
            }
        }

        public async System.Threading.Tasks.Task<HttpResponseMessage> PutAsync<TRequest>(string serviceUrl, TRequest request, bool hasToken, Dictionary<string, string> headers = null)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        Client.DefaultRequestHeaders.Add(h.Key, h.Value);
                    }
                }
                if (hasToken)
                {
                    await AddOAuthPassword(Client);
                }

                // Body handling matches PostAsync: form content as it is, everything else as JSON.
                if (request is FormUrlEncodedContent formRequest)
                {
                    return await Client.PutAsync(serviceUrl, formRequest);
                }
                else
                {
                    var jsonBody = JsonConvert.SerializeObject(request);
                    return await Client.PutAsync(serviceUrl, new StringContent(jsonBody, Encoding.UTF8, "application/json"));
                }
            }
        }

        public async System.Threading.Tasks.Task<HttpResponseMessage> DeleteAsync(string serviceUrl, bool hasToken, Dictionary<string, string> headers = null)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        Client.DefaultRequestHeaders.Add(h.Key, h.Value);
                    }
                }

                if (hasToken)
                {
                    await AddOAuthPassword(Client);
                }

                return await Client.DeleteAsync(serviceUrl);
            }
        }

        /// <summary>
        /// All callers in this class pass only the client, so the defaults always lead into the
        /// RefreshToken branch; the method returns false, leaving the client unchanged, when no
        /// token comes back.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> AddOAuthPassword(HttpClient client, string authorizationToken = null, bool hasAuthorizationToken = true)
        {
            if (hasAuthorizationToken &&
                    string.IsNullOrEmpty(authorizationToken))
            {
                var accessToken = await RefreshToken();
                // Data is null for a refused refresh, for the offline answer and after an
                // exception, since those results are built without it.
                var result = accessToken.Data;

                if (result == null)
                {
                    return false;
                }

                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + result.Access_token);
            }

            return true;
        }

        /// <summary>
        /// Reports its outcome through the status code rather than by throwing: OK with the cached
        /// token, the server's own response after a refresh attempt, RequestTimeout when offline,
        /// and BadRequest when anything throws.
        /// </summary>
        public async System.Threading.Tasks.Task<ResponseBase<Token>> RefreshToken()
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                try
                {
                    var expirationTime = resourcesService.GetValueOrDefault("ExpirationTime", DateTime.MinValue);
                    // The stored token is read before the expiry test because both branches need
                    // it: the cached answer returns it, and the refresh sends its Refresh_Token.
                    var tokenData = await secureStorageService.GetAsync<Token>("DriverToken");
                    // Refreshes 30 seconds early: with an expiry 100 seconds away the cached token
                    // is returned, and with one 20 seconds away a refresh starts.
                    if (expirationTime.AddSeconds(-30) <= DateTime.UtcNow)
                    {
                        if (networkService.IsNetworkAvailable)
                        {
                            var serviceUrl = string.Format(resourcesService.GetSetting("SecurityApiUri") + resourcesService.GetSetting("LoginEndPoint"));
                            var clientId = resourcesService.GetSetting("ClientId").ToString();
                            var clientSecret = resourcesService.GetSetting("ClientSecret").ToString();

                            var tokenResult = await Client.RequestRefreshTokenAsync(new RefreshTokenRequest
                            {
                                Address = serviceUrl,
                                GrantType = "refresh_token",
                                ClientId = clientId,
                                ClientSecret = clientSecret,
                                RefreshToken = tokenData.Refresh_Token
                            });

                            var response = tokenResult.HttpResponse;
                            if (response.IsSuccessStatusCode)
                            {
                                var httpResponse = new ResponseBase<Token>();
                                httpResponse.HttpResponse = response;
                                httpResponse.Data = await jsonService.GetSerializedResponse<Token>(response);

                                // Expires_in counts seconds from now, so a value of 3600 stores an
                                // expiry one hour ahead in UTC, matching the UtcNow comparison
                                // above.
                                resourcesService.AddOrUpdateValue("ExpirationTime", DateTime.UtcNow.AddSeconds(httpResponse.Data.Expires_in));
                                // Saving the new token replaces the stored refresh token as well,
                                // so the next refresh sends the one just issued.
                                await secureStorageService.SetAsync(httpResponse.Data, "DriverToken");
                                return httpResponse;
                            }
                            else
                            {
                                // A refused refresh leaves the old token and expiry in storage and
                                // returns the server's response with no Data.
                                var httpResponse = new ResponseBase<Token>();
                                httpResponse.HttpResponse = response;
                                return httpResponse;
                            }
                        }

                        // The token is due but there is no internet access: a RequestTimeout
                        // response is built locally, with no Data.
                        var offlineResponse = new ResponseBase<Token>();
                        offlineResponse.HttpResponse = new HttpResponseMessage();
                        offlineResponse.HttpResponse.StatusCode = HttpStatusCode.RequestTimeout;
                        return offlineResponse;
                    }
                    // The token is still valid: no network call is made, and an OK response is
                    // built locally around the stored token.
                    var cachedTokenResponse = new ResponseBase<Token>();
                    cachedTokenResponse.HttpResponse = new HttpResponseMessage();
                    cachedTokenResponse.HttpResponse.StatusCode = HttpStatusCode.OK;
                    cachedTokenResponse.Data = tokenData;
                    return cachedTokenResponse;
                }
                catch (Exception ex)
                {
                    // Any failure in the steps above, such as a storage or parsing error, is
                    // tracked and turned into a BadRequest with no Data, so no exception from
                    // these steps reaches the caller.
                    metricsService.TrackException(ex);
                    var httpResponse = new ResponseBase<Token>();
                    httpResponse.HttpResponse = new HttpResponseMessage();
                    httpResponse.HttpResponse.StatusCode = HttpStatusCode.BadRequest;
                    return httpResponse;
                }
            }
        }

        /// <summary>
        /// Wraps one piece of content in a multipart/form-data body and posts it; disposing
        /// formData also disposes the content passed in, so the caller can't reuse that content
        /// after this call.
        /// </summary>
        public async System.Threading.Tasks.Task<HttpResponseMessage> PostMultiPartAsync(string serviceUrl, HttpContent multipart, string fileName = null, string name = null, bool hasToken = false, Dictionary<string, string> headers = null)
        {
            var httpClientHandler = new HttpClientHandler();

            using (var Client = new HttpClient(httpClientHandler))
            {
                using (var formData = new MultipartFormDataContent())
                {
                    // The name and file name are optional: the content goes in with those given.
                    if (name == null)
                        formData.Add(multipart);
                    else if (fileName == null)
                        formData.Add(multipart, name);
                    else
                        formData.Add(multipart, name, fileName);
                    
                    // The headers and the Bearer token are added in the same way as in the other
                    // request methods.
                    if (headers != null)
                    {
                        foreach (var h in headers)
                        {
                            Client.DefaultRequestHeaders.Add(h.Key, h.Value);
                        }
                    }

                    if (hasToken)
                    {
                        await AddOAuthPassword(Client);
                    }

                    return await Client.PostAsync(serviceUrl, formData);
                }
            }
        }
    }
}
