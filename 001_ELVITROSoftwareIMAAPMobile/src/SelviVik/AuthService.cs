using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile;
using IdentityModel.Client;
using Serilog;

namespace SelviVik.Xamarin.Services
{
    /// <summary>
    /// The signed-in user's token: where to sign in, whether the token is still valid, and keeping
    /// it in the local store.
    /// </summary>
    public interface IAuthService
    {
        AuthorizeResponse AuthResponse { get; set; }

        bool IsValid { get; }

        string RedirectUrl { get; }

        RequestUrl AuthServerRequestUrl { get; }

        void Initialise();

        Task PersistToken();

        Task ClearToken();

        bool IsValidForOfflineLogin();

        HttpClient GetNewHttpClient();
    }

    public class AuthService : IAuthService
    {
        private readonly ILogger _logger;

        public AuthService(ILogger logger)
        {
            _logger = logger;
        }

        public AuthorizeResponse AuthResponse { get; set; }

        /// <summary>
        /// True while the access token is a JWT whose expiry is still ahead.
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    var token = AuthResponse?.AccessToken;
                    return !string.IsNullOrEmpty(token) && new JwtSecurityTokenHandler().ReadJwtToken(token).ValidTo > DateTime.UtcNow;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Unreadable access token");
                    return false;
                }
            }
        }

        public string RedirectUrl => Store.Config.MobileRedirectUrl;

        public RequestUrl AuthServerRequestUrl => new RequestUrl($"{Store.Config.IDServerUrl}connect/authorize");

        /// <summary>
        /// Takes the token kept by an earlier sign-in.
        /// </summary>
        public void Initialise()
        {
            AuthResponse = App.Database.GetAuthResponse();
        }

        public Task PersistToken()
        {
            App.Database.SetAuthResponse(AuthResponse);
            return Task.CompletedTask;
        }

        public Task ClearToken()
        {
            AuthResponse = null;
            App.Database.SetAuthResponse(null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An earlier sign-in on this device, current or replaced, lets the user work offline.
        /// </summary>
        public bool IsValidForOfflineLogin()
        {
            var lastResponse = App.Database.GetLastAuthResponse();
            return !string.IsNullOrEmpty(AuthResponse?.AccessToken) || (lastResponse != null && lastResponse != "null");
        }

        public HttpClient GetNewHttpClient()
        {
            return new HttpClient();
        }
    }

    /// <summary>
    /// The result of a call that reports failure instead of throwing.
    /// </summary>
    public class ApiResponse<T>
    {
        public bool WasSuccessful { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public T Content { get; set; }

        public static ApiResponse<T> ErrorResponse(string message, HttpStatusCode statusCode)
        {
            return new ApiResponse<T> { WasSuccessful = false, StatusCode = statusCode };
        }
    }
}
