/*
 * Sends HTTP GET, POST and DELETE calls to the API and turns the JSON replies into typed results.
 * Most request methods get their client from GetHttpClient, which may raise a session-expired
 * message and attaches the stored access token as headers; clients from GetHttpClient are disposed
 * when the call ends. When a reply arrives, ValidateResponse logs any failure,
 * ShowMessageIfUnauthorized shows a snackbar on a 401, and EnsureSuccessStatusCode throws for any
 * non-success code before the body is deserialized. A shared CancellationTokenSource, cancelled
 * and renewed through ForceStopRestService, stops new requests from starting. ExampleCall instead
 * wraps its outcome in an ApiResponse and never throws.
 */
using SelviVik.Xamarin.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public class RestImaapService : IRestImaapService
    {


        readonly ILogger _logger;
        readonly IAuthService _authService;


        private readonly string ApiServerUrl;
        /// <summary>
        /// Shared by every request method that checks it. Once cancelled, it stays cancelled until
        /// ForceStopRestService(true) swaps in a fresh source.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        public RestImaapService(ILogger log, IAuthService authsvc, string apiServerUrl)
        {
            _logger = log;
            _authService = authsvc;
            ApiServerUrl = apiServerUrl;
        }


        /// <summary>
        /// Plain GET on a client with no auth headers. The body text is returned for any status
        /// code, with no status check and no deserialization.
        /// </summary>
        public async Task<string> ProcessGetRequest(string url)
        {
            


            using (var httpClient = new HttpClient())
            {
                _logger.Debug("HTTP Get Request Posted");
                var response = await httpClient.GetAsync(url);

                var responseText = await response.Content.ReadAsStringAsync();
                _logger.Debug("Response body -> " + responseText);
                return responseText;
            }
            
        }

        /// <summary>
        /// Authenticated GET. The reply body is deserialized into TInstance only after the status
        /// checks pass; a non-success code makes EnsureSuccessStatusCode throw HttpRequestException
        /// instead.
        /// </summary>
        public async Task<TInstance> ProcessGetRequest<TInstance>(string url)
        {
            using (var httpClient = GetHttpClient(true))
            {

                // The token is checked only here, before sending, and is not passed to GetAsync,
                // so cancelling does not stop a request already in flight. The
                // OperationCanceledException thrown here is not caught by this method and reaches
                // the caller unchanged.
                cts?.Token.ThrowIfCancellationRequested();

                _logger.Debug("HTTP Get Request Posted");
                var response = await httpClient.GetAsync(url);

                _logger.Debug("HTTP Request Posted and Response Received -> " + response);

                ValidateResponse(response, url);
                // Runs before EnsureSuccessStatusCode so that the 401 snackbar is queued even
                // though the next line throws.
                ShowMessageIfUnauthorized(response.StatusCode);
                response.EnsureSuccessStatusCode();


                _logger.Debug("HTTP Request waiting for response");
                var responseText = await response.Content.ReadAsStringAsync();
                _logger.Debug("Response body -> " + responseText);
                var results = JsonConvert.DeserializeObject<TInstance>(responseText);

                _logger.Debug("De-serialization Completed... About to return the results");
                return results;
            }

        }


        /// <summary>
        /// Unlike the generic methods, this one reports failure through the returned ApiResponse. A
        /// non-success status gives an error response with that status code, and any exception
        /// gives one carrying the exception's type name with RequestTimeout.
        /// </summary>
        public async Task<ApiResponse<List<ImaapDummyModel>>> ExampleCall()
        {
            try
            {
                _logger.Information("ExampleCall");

                // The address is read now, not when the service was built: App builds it before a
                // registered start loads the tenant's addresses.
                var response = await _authService.GetNewHttpClient().GetAsync(Store.Config.CommonApiUrl + "api/getImaapDummyModel");

                // Stays empty when there is no content. Deserializing an empty string yields null,
                // so a successful reply with no body returns Content as null.
                var responseJson = string.Empty;

                if (response.Content != null)
                {
                    responseJson = await response.Content.ReadAsStringAsync();
                    _logger.Information($"Response GetJobs ({response.ReasonPhrase}) {responseJson}");
                }

                if (response.IsSuccessStatusCode)
                {
                    var serviceResponse = JsonConvert.DeserializeObject<List<ImaapDummyModel>>(responseJson, new JsonSerializerSettings
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore
                    });

                    return new ApiResponse<List<ImaapDummyModel>>
                    {
                        WasSuccessful = response.IsSuccessStatusCode,
                        StatusCode = response.StatusCode,
                        Content = serviceResponse
                    };
                }
                else
                {
                    return ApiResponse<List<ImaapDummyModel>>.ErrorResponse("ExampleCall Call Failed", response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                // The status code is RequestTimeout for every kind of exception; the exception's
                // type name is the only detail passed back to the caller.
                var errorResponse = ApiResponse<List<ImaapDummyModel>>.ErrorResponse(ex.GetType().ToString(), HttpStatusCode.RequestTimeout);
                _logger.Error(ex, "Imaap App Exception");
                return errorResponse;
            }

        }


        /// <summary>
        /// Only logs and never throws, which leaves the failure to EnsureSuccessStatusCode at each
        /// call site. For 401, 404 and 500 a specific line is logged first, and every non-success
        /// code, those three included, also gets the generic line.
        /// </summary>
        void ValidateResponse(HttpResponseMessage response, string url)
        {
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.Error("RestImaapService : API Request Failed.... Unauthorized Exception... for the URL: " + url + response.StatusCode.ToString());
                }
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    _logger.Error("RestImaapService : API Request Failed.... Resource Not Found... for the URL: " + url + response.StatusCode.ToString());
                }
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    _logger.Error("RestImaapService : API Request Failed.... Internal Server Error for the URL: " + url + response.StatusCode.ToString());
                }
                _logger.Error("RestImaapService : API Request Failed.... Default Exception Block for the URL: " + url + response.StatusCode.ToString());
            }
        }



        /// <summary>
        /// When checkIfTokenValid is true and the stored token is missing or expired, the
        /// session-expired message is posted, but the client is still returned and the request goes
        /// ahead. The token headers are added only when a token exists.
        /// </summary>
        HttpClient GetHttpClient(bool checkIfTokenValid = true)
        {
            var httpClient = _authService.GetNewHttpClient();
            var originalToken = _authService.AuthResponse?.AccessToken ?? string.Empty;
            bool showTokenExpired;

            if(checkIfTokenValid)
            {
                if (string.IsNullOrEmpty(originalToken) || IsTokenExpired(originalToken))
                {
                    // True only for a token that is present but expired. Example: an empty token
                    // sends false, while a token whose expiry has passed sends true.
                    showTokenExpired = !string.IsNullOrEmpty(originalToken) && IsTokenExpired(originalToken);

                    // The send is queued to the main thread for UI subscribers and does not wait
                    // for them to run.
                    Device.BeginInvokeOnMainThread(() =>
                        MessagingCenter.Send<object, bool>(this, "EVENT_SESSION_EXPIRED_EXCEPTION", showTokenExpired));
                }
            }

            

            if (!string.IsNullOrEmpty(originalToken))
            {
                // HttpHeaders.Add appends another value rather than replacing the old one, so any
                // existing value is removed first to keep exactly one.
                if (httpClient.DefaultRequestHeaders.Contains("x-bif-private-token".ToLowerInvariant()))
                {
                    httpClient.DefaultRequestHeaders.Remove("x-bif-private-token".ToLowerInvariant());
                }

                httpClient.DefaultRequestHeaders.Add("x-bif-private-token".ToLowerInvariant(), originalToken);

                _logger.Debug("AuthToken #### added to request headers");

                if (httpClient.DefaultRequestHeaders.Contains("x-app-client-token".ToLowerInvariant()))
                {
                    httpClient.DefaultRequestHeaders.Remove("x-app-client-token".ToLowerInvariant());
                }
                httpClient.DefaultRequestHeaders.Add("x-app-client-token".ToLowerInvariant(), "YOUR_APP_CLIENT_TOKEN");
            }

            return httpClient;
        }



        //checks if the bearer token has expired
        bool IsTokenExpired(string bearerToken)
        {
            // Reads the JWT without verifying its signature and compares only its expiry (ValidTo,
            // in UTC) with the current UTC time; for example, a ValidTo one second before now
            // gives true. Empty, unparsable or non-JWT input also counts as expired, so a bad
            // token takes the same path as a stale one.
            try
            {
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    // Removes "Bearer " from the value; otherwise ReadToken would throw on the
                    // prefixed string and the catch would report the token as expired.
                    bearerToken = bearerToken.Replace("Bearer ", "");
                    var token = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler()
                        .ReadToken(bearerToken) as System.IdentityModel.Tokens.Jwt.JwtSecurityToken;
                    // ReadToken returns a general SecurityToken, and anything that is not a
                    // JwtSecurityToken falls through to true.
                    if (token != null)
                        return token.ValidTo < DateTime.UtcNow;
                }
                return true;
            }
            catch
            {
                return true;
            }

        }


        /// <summary>
        /// Serializes data to JSON with dates in the Microsoft "\/Date(...)\/" form and posts it
        /// with the auth headers. Any failure, including cancellation, HTTP errors and JSON errors,
        /// is rethrown as a plain Exception whose message holds the original message and stack
        /// trace; the original exception is not kept as InnerException.
        /// </summary>
        public async Task<TInstance> ProcessPostRequest<TInstance>(string url, object data)
        {
            _logger.Debug("About to start processing a get request on URL -> " + url);

            using (var httpClient = GetHttpClient(true))
            {

                try
                {
                    cts?.Token.ThrowIfCancellationRequested();
                    var serializerSettings = new JsonSerializerSettings() { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
                    var testData = JsonConvert.SerializeObject(data, serializerSettings);
                    var postData = new StringContent(JsonConvert.SerializeObject(data, serializerSettings), Encoding.UTF8, "application/json");
                    var response = await httpClient.PostAsync(url, postData);

                    _logger.Debug("HTTP Request Posted and Response Received -> " + response);

                    ValidateResponse(response, url);
                    ShowMessageIfUnauthorized(response.StatusCode);
                    response.EnsureSuccessStatusCode();

                    var responseText = await response.Content.ReadAsStringAsync();
                    _logger.Debug("Response body -> " + responseText);
                    _logger.Debug("HTTP Response Processed and About to de-serialize...");
                    var results = JsonConvert.DeserializeObject<TInstance>(responseText);

                    _logger.Debug("De-serialization Completed... About to return the results");
                    return results;
                }
                catch (WebException wEx)
                {

                    throw new Exception("Unhandled exception from post request.\n Error Message : " + wEx.Message + " \n Stack Trace : " + wEx.StackTrace);
                }
                catch (Exception ex)
                {

                    throw new Exception("Unhandled exception from post request.\n Error Message : " + ex.Message + " \n Stack Trace : " + ex.StackTrace);
                }
            }
           
        }


        /// <summary>
        /// Posts without checking the stored token and without the unauthorized snackbar, and never
        /// consults the cancellation source. The caller's header key and value are added on top of
        /// any token headers. Default JSON settings apply, so dates are written in ISO format
        /// rather than the Microsoft form used by ProcessPostRequest.
        /// </summary>
        public async Task<TInstance> ProcessPostTenantRequest<TInstance>(string url, object data, string headerKey, string apiHeader)
        {
            _logger.Debug("About to start processing a get request on URL -> " + url);
            using (var httpClient = GetHttpClient(false))
            {

                try
                {

                    // Unlike the token headers, this header is not removed first, so a key already
                    // on the client gets a second value.
                    httpClient.DefaultRequestHeaders.Add(headerKey, apiHeader);

                    var postData = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                    var response = await httpClient.PostAsync(url, postData);

                    _logger.Debug("HTTP Request Posted and Response Received -> " + response);


                    ValidateResponse(response, url);
                    response.EnsureSuccessStatusCode();

                    var responseText = await response.Content.ReadAsStringAsync();
                    _logger.Debug("Response body -> " + responseText);
                    _logger.Debug("HTTP Response Processed and About to de-serialize...");
                    var results = JsonConvert.DeserializeObject<TInstance>(responseText);

                    _logger.Debug("De-serialization Completed... About to return the results");
                    return results;
                }
                catch (WebException wEx)
                {

                    throw new Exception("Unhandled exception from post request.\n Error Message : " + wEx.Message + " \n Stack Trace : " + wEx.StackTrace);
                }
                catch (Exception ex)
                {

                    throw new Exception("Unhandled exception from post request.\n Error Message : " + ex.Message + " \n Stack Trace : " + ex.StackTrace);
                }
            }


           
        }


        /// <summary>
        /// Follows the same flow as ProcessPostRequest but with default JSON date handling. Every
        /// failure becomes an Exception with only a fixed message, and neither the original message
        /// nor the original exception is passed on.
        /// </summary>
        public async Task<TInstance> ProcessPostAttachmentRequest<TInstance>(string url, object data)
        {
            _logger.Debug("About to start processing a get request on URL -> " + url);
            using (var httpClient = GetHttpClient(true))
            {

                try
                {
                    cts?.Token.ThrowIfCancellationRequested();
                    var postData = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                    // Awaited so the calling thread is not blocked until the response arrives.
                    var response = await httpClient.PostAsync(url, postData);

                    _logger.Debug("HTTP Request Posted and Response Received -> " + response);

                    ValidateResponse(response, url);
                    ShowMessageIfUnauthorized(response.StatusCode);
                    response.EnsureSuccessStatusCode();

                    var responseText = await response.Content.ReadAsStringAsync();
                    _logger.Debug("Response body -> " + responseText);
                    _logger.Debug("HTTP Response Processed and About to de-serialize...");
                    var results = JsonConvert.DeserializeObject<TInstance>(responseText);

                    _logger.Debug("De-serialization Completed... About to return the results");
                    return results;
                }
                catch (WebException)
                {

                    throw new Exception("Unhandled exception from post request");
                }
                catch (Exception)
                {

                    throw new Exception("Unhandled exception from post request");
                }
            }

            
        }


        /// <summary>
        /// Authenticated DELETE that deserializes the reply body into TInstance. Every exception,
        /// cancellation included, is rewrapped with the original message and stack trace in its
        /// text.
        /// </summary>
        public async Task<TInstance> ProcessDeleteRequest<TInstance>(string url)
        {
            using (var httpClient = GetHttpClient(true))
            {

                try
                {
                    cts?.Token.ThrowIfCancellationRequested();
                    _logger.Debug("HTTP Delete Request Posted");
                    var response = await httpClient.DeleteAsync(url);

                    _logger.Debug("HTTP Request Posted and Response Received -> " + response);

                    ValidateResponse(response, url);
                    ShowMessageIfUnauthorized(response.StatusCode);
                    response.EnsureSuccessStatusCode();

                    _logger.Debug("HTTP Request waiting for response");
                    var responseText = await response.Content.ReadAsStringAsync();
                    _logger.Debug("Response body -> " + responseText);
                    var results = JsonConvert.DeserializeObject<TInstance>(responseText);

                    _logger.Debug("De-serialization Completed... About to return the results");
                    return results;
                }
                catch (Exception ex)
                {

                    throw new Exception("Unhandled exception from post request\n Error Message : " + ex.Message + " \n Stack Trace : " + ex.StackTrace);
                }

            }


        }

        /// <summary>
        /// With renew false, it cancels the shared source, so every later request that checks it
        /// throws before sending. That lasts until a call with renew true, which disposes the old
        /// source and creates a new, uncancelled one. Renewing returns without cancelling anything.
        /// </summary>
        public void ForceStopRestService(bool renew = false)
        {
            if (renew)
            {
                cts?.Dispose();
                cts = new CancellationTokenSource();
                return;
            }


            cts?.Cancel();
        }

        /// <summary>
        /// Fire-and-forget: the snackbar is queued on the UI thread for 2000 ms and the caller does
        /// not wait for it, so the HTTP method goes on and throws straight away.
        /// </summary>
        private void ShowMessageIfUnauthorized(HttpStatusCode statusCode)
        {
            if (statusCode == HttpStatusCode.Unauthorized)
            {
                App.UIThreadService.RunAnonymousMethod(async () =>
                {
                    await App.UIThreadService.ShowSnackbar(Resources.ImaapMobile.Unauthorized, 2000);
                });
            }
        }
    }
}
