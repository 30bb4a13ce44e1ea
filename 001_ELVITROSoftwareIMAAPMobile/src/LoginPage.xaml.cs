/*
 * Runs the app's sign-in through an embedded web view. Each time the page appears, StartFlow
 * builds an authorization URL with a fresh state value and loads it. The Navigating handler
 * watches for the redirect URL, checks the returned state, persists the tokens and loads
 * application settings. LoadApplicationSettings checks the locally stored privileges and then
 * shows MainPage or an unauthorized page, and the shared CancellationTokenSource makes that work
 * run at most once per page. An offline login button appears only when the device has no Internet
 * access and a previous auth response is stored, and connectivity changes toggle it while the page
 * is visible.
 */
using SelviVik.Xamarin.Services;
using IdentityModel.Client;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Helpers;
using System.Threading;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Set by StartFlow and compared with the state echoed back in the redirect; it is
        /// regenerated on every OnAppearing, so a redirect answering an older request is ignored.
        /// </summary>
        private string _currentCSRFToken;
        private readonly bool _showExpiredInfo;
        readonly IAuthService AuthService;
        /// <summary>
        /// Read from the local database on every access rather than cached.
        /// </summary>
        public bool CanGoOffline => App.Database.GetLastAuthResponse() != null;
        /// <summary>
        /// Never passed to any operation; it only works as a one-shot flag that
        /// LoadApplicationSettings cancels and disposes on its first valid pass, so later calls
        /// return early.
        /// </summary>
        CancellationTokenSource cts = new CancellationTokenSource();

        public LoginPage(bool showExpiredInfo = false)
        {

            _showExpiredInfo = showExpiredInfo;

            InitializeComponent();

            // Offline login is hidden when online, or when no earlier auth response exists to
            // check against.
            if (App.GetConnectivity.IsConnected || !CanGoOffline)
            {
                btnOfflineLogin.IsVisible = false;
            }

            //Subscribe Navigated events
            wvLogin.SubscribeNavigated(WvLogin_Navigated);
            //Subscribe Navigating events
            wvLogin.SubscribeNavigating(WvLogin_Navigating);

            AuthService = App.AuthSvc;

            //Ready to get privialidge
            App.IsReadyToGetPrivileage = false;

            //Checks if the logged in user stored in Xamarin Secure Storage is valid
            //If valid logs in the User
            if (App.AuthSvc.IsValid)
            {
                // A still-valid stored token skips the web login and replaces the main page at
                // once.
                App.RootPage = new MainPage(null);
                Application.Current.MainPage = App.RootPage;
            }
        }

        protected override void OnAppearing()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Generates a new state value and reloads the web view each time the page appears.
            StartFlow("token", "imaapcrashapi");

            if (_showExpiredInfo)
                App.UIThreadService.RunAnonymousMethod(async () =>
                {
                    // The snackbar stays up for 2750 ms.
                    await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.SnackbarAsync(ImaapMobile.TokenExpiryLoginRequestTitle, 2750);
                });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so a hidden page does not toggle its
            // button.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        #region Load Application Settings

        /// <summary>
        /// Runs after every completed navigation; until the token is valid it only shows the web
        /// view.
        /// </summary>
        private async void WvLogin_Navigated(object sender, WebNavigatedEventArgs e)
        {
            await LoadApplicationSettings();
        }

        /// <summary>
        /// Returns false when no privilege record exists (after clearing the token and showing the
        /// unauthorized page) or on any exception; it returns true when the user has no role, so
        /// the caller still loads user information then.
        /// </summary>
        private async Task<bool> ValidateUserPrivileges()
        {
            try
            {
                var masterData = await App.Database.GetMobilePrivileges();
                if (masterData == null)
                {
                    await App.AuthSvc.ClearToken();
                    App.RemoteService.ForceStopRestService(false);
                    App.UIThreadService.SetUnauthorizedPage();
                    return false;
                }
                else if(masterData.IsUserRoleAssigned)
                {
                    //Part of Launch Process
                    var tasks = new List<Task>
                {
                   App.Database.CheckAndLoadLookupDetails(),
                   App.Database.UpdateMasterData(),
                   App.Database.GetArfAutoPopulateFormFieldDetails()
                };

                    // The two privilege tasks join the list so all five are awaited together; if
                    // any fails, WhenAll throws, the catch returns false and MainPage is not set.
                    var (formFieldTask, crashTemplateTask) = App.Database.LoadPrivilegesAsync();
                    tasks.Add(formFieldTask);
                    tasks.Add(crashTemplateTask);

                    await Task.WhenAll(tasks.ToArray());

                    App.RootPage = new MainPage(null);
                    Application.Current.MainPage = App.RootPage;
                }
                else
                {
                    Application.Current.MainPage = new UnAuthorizedPage();
                }
            }
            catch(Exception ex)
            {
                Log.Error($"Message : {ex.Message} Stack Trace : {ex.StackTrace}");
                return false;
            }
          
            return true;

        }

        /// <summary>
        /// Navigating fires before the web view loads the redirect URL, and the URL is matched by
        /// substring.
        /// </summary>
        private async void WvLogin_Navigating(object sender, WebNavigatingEventArgs e)
        {
            try
            {
                if (e.Url.Contains(AuthService.RedirectUrl))
                {
                    // Hidden before the state check, so on a mismatch the web view stays hidden
                    // and nothing is persisted.
                    wvLogin.IsVisible = false;

                    AuthService.AuthResponse = new AuthorizeResponse(e.Url);

                    if (AuthService.AuthResponse.Values["state"] != _currentCSRFToken)
                    {
                        return;
                    }
                    // The text is never shown; it only proves that at least one token was present
                    // and decodable. A malformed token makes DecodeToken throw into the catch
                    // below.
                    var result = "";
                    if (!string.IsNullOrWhiteSpace(AuthService.AuthResponse.IdentityToken))
                    {
                        result += "Identity token \r\n";
                        result = result + DecodeToken(AuthService.AuthResponse.IdentityToken) + "\r\n";
                    }

                    if (!string.IsNullOrWhiteSpace(AuthService.AuthResponse.AccessToken))
                    {
                        result += "Access token \r\n";
                        result = result + DecodeToken(AuthService.AuthResponse.AccessToken);
                    }

                    Log.Error("\nToken received");

                    // Empty means neither an identity nor an access token came back.
                    if(string.IsNullOrEmpty(result))
                    {
                        return;
                    }

                    // Tokens are persisted first because LoadApplicationSettings does its work
                    // only when App.AuthSvc.IsValid.
                    await AuthService.PersistToken();

                    await LoadApplicationSettings();
                }
            }
            catch(Exception exception)
            {
                Log.Error(exception, "");

            }
        }
        
        void GetIdTokenAndAccessToken(object sender, EventArgs e)
        {
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Initiate authentication process
        /// </summary>
        /// <param name="responseType">Response type token determines if we need the code</param>
        /// <param name="scope">Scope of the toekns</param>
        public void StartFlow(string responseType, string scope)
        {
            //Create RequestUrl in IdentityModel
            var request = App.AuthSvc.AuthServerRequestUrl;
            // redirect_uri must be the same value that WvLogin_Navigating looks for in navigated
            // URLs.
            var options = new Dictionary<string, string>
            {
                {"client_id", "imaap_mobile_client"},
                {"response_type", responseType},
                {"scope", scope},
                { "redirect_uri", AuthService.RedirectUrl }
            };

            //CSRF
            _currentCSRFToken = Guid.NewGuid().ToString("N");
            options.Add("state", _currentCSRFToken);

            //Assigining RequestUrl
            var source = new UrlWebViewSource
            {
                Url = request.Create(options)
            };
            // Setting the source starts navigation, which fires the Navigating and Navigated
            // handlers.
            wvLogin.Source = source;
        }

        /// <summary>
        /// Helper method to decode a given JWT
        /// </summary>
        private string DecodeToken(string token)
        {
            // Takes the middle, payload segment of the dot-separated JWT.
            var payload = token.Split('.')[1];
            // Converts base64url characters to standard base64.
            payload = payload.Replace('-', '+').Replace('_', '/');
            // Pads the payload to a multiple of four characters; for example, length 22 gives
            // remainder 2, so "==" makes it 24. A remainder of 1 is left as is, and
            // Convert.FromBase64String rejects that input.
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
                case 0: break;
                case 1: break;
            }
            var data = Convert.FromBase64String(payload);
            // Returns the payload re-serialised as indented JSON.
            return JObject.Parse(Encoding.UTF8.GetString(data, 0, data.Count())).ToString();
        }

        #endregion

        #region Button Click

        private void LoginInOffline(object sender, EventArgs e)
        {
            // If offline login is not valid, the click does nothing.
            if (App.AuthSvc.IsValidForOfflineLogin())
            {
                // Loads component privileges from the local database into Store before the
                // dashboard opens.
                Store.Components = App.Database.GetComponentPrivileges();
                App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
      
            }
        }

        #endregion

        #region Connectivity Changed

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only full Internet access hides the button; any other access level shows it when
            // CanGoOffline is true.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                btnOfflineLogin.IsVisible = false;
            }
            else
            {
                //Only Shows the go offline button if the user has logged in before
                if (CanGoOffline)
                {
                    btnOfflineLogin.IsVisible = true;
                }
            }
        }

        #endregion


        private async Task LoadApplicationSettings()
        {
            if (App.AuthSvc.IsValid)
            {
                // The cts is already cancelled after the first successful pass, so repeated
                // Navigated or Navigating events stop here.
                if (cts == null || cts.IsCancellationRequested) {
                    return;
                }

                cts?.Cancel();
                cts?.Dispose();

                wvLogin.IsVisible = false;
                loader.IsVisible = true;

                // Clears session values before the privilege check repopulates data.
                Store.ClearStoreSessionVariables();

                if (await ValidateUserPrivileges())
                {
                    // User information and the security setting load in parallel, and only after
                    // the privilege check succeeds.
                    var userInformationTask = App.Database.GetUserInformation();
                    var securitySettingTask = App.Database.GetUserDataSecuritySetting();
                    await Task.WhenAll(userInformationTask, securitySettingTask);
                }

                loader.IsVisible = false;

                // Unsubscribes both handlers so later navigations no longer trigger this method.
                wvLogin.UnSubscribeNavigated(WvLogin_Navigated);

                //Unsubscribe Navigating events
                wvLogin.UnSubscribeNavigating(WvLogin_Navigating);
            }
            else
            {
                // Without a valid token the login form stays visible and the background image is
                // hidden.
                wvLogin.IsVisible = true;
                bgImage.IsVisible = false;
            }

        }
    }
}
