/*
 * Starts the mobile app and holds its shared services and settings as static state. The
 * constructor builds the services in dependency order and reads the tenant registration from the
 * local crash database. An unregistered device gets the registration screen; a registered one
 * loads its stored addresses, may refresh them from the server in the background, and opens the
 * main, login or login-error page depending on the saved token and on connectivity. Other code
 * reaches services, message names and UI helpers through the static members, so `Initialise` must
 * have run before they are used.
 */
#nullable enable
using System;
using System.Collections.Generic;
using Serilog;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.IO;
using XF.Material.Forms;
using ELVITRO.Software.IMAAPMobile.Views;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Resources;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ELVITRO.Software.IMAAPMobile.Models;
using SelviVik.Xamarin;
using SelviVik.Xamarin.Services;
using ELVITRO.Software.IMAAPMobile.Data;
using ELVITRO.Software.IMAAPMobile.Shared;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class App : Application
    {

        // #############################################################
        // Fields
        // #############################################################
        private static CrashDatabase? database;
        public const string ResourceId = "ELVITRO.Software.IMAAPMobile.Resources.ImaapMobile";
        public const string EVENT_LAUNCH_MAIN_PAGE = "EVENT_LAUNCH_MAIN_PAGE";
        public const string EVENT_LAUNCH_CRASH_DELETE = "EVENT_LAUNCH_CRASH_DELETE";
        public const string EVENT_LAUNCH_SEARCH_PAGE = "EVENT_LAUNCH_SEARCH_PAGE";
        public const string EVENT_RESET_CONTROLS = "EVENT_RESET_CONTROLS";
        /// <summary>
        /// The value lacks the EVENT_ prefix the other names carry, so publishers and subscribers
        /// must both use this constant rather than retyping the string.
        /// </summary>
        public const string EVENT_PAGE_SELECTED = "PAGE_SELECTED";
        public const string EVENT_LAUNCH_VEHICLE_DELETE = "EVENT_LAUNCH_VEHICLE_DELETE";
        public const string EVENT_LAUNCH_CASUALTY_DELETE = "EVENT_LAUNCH_CASUALTY_DELETE";
        public const string EVENT_REQUEST_LOCATION_ACCESS_PERMISSION = "EVENT_REQUEST_LOCATION_ACCESS_PERMISSION";
        public const string EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE = "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE";
        public const string EVENT_GET_CURRENT_LOCATION = "EVENT_GET_CURRENT_LOCATION";
        public const string EVENT_UNHANDLED_EXCEPTION = "EVENT_UNHANDLED_EXCEPTION";
        public const string EVENT_SESSION_EXPIRED_EXCEPTION = "EVENT_SESSION_EXPIRED_EXCEPTION";
        public const string EVENT_AUTOPOPULATE_FIELDS = "EVENT_AUTOPOPULATE_FIELDS";
        public const string EVENT_LAUNCH_ATTACHMENT_DELETE = "EVENT_LAUNCH_ATTACHMENT_DELETE";
        public const string EVENT_REBIND_FORM_FIELD_VISIBILITY = "EVENT_REBIND_FORM_FIELD_VISIBILITY";
        public const string EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS = "EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS";
        public const string EVENT_CLOSE_POP_UP_CONFIRMATION = "EVENT_CLOSE_POP_UP_CONFIRMATION";
        public const string EVENT_AUTOPOPULATE_CHILD_FORM_FIELD = "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD";
        public const string EVENT_SYNC_PENDING_CRASHES = "EVENT_SYNC_PENDING_CRASHES";
        public const string EVENT_SHOW_LOCATION_ON_MAP = "EVENT_SHOW_LOCATION_ON_MAP";

        public static Layout? SwipedLayout { get; set; }
        public static IAuthService? AuthSvc { get; private set; }
        public static IConnectivity? GetConnectivity { get; set; }
        public static IRemoteService? RemoteService { get; set; }
        public static IImaapPersistence? ImaapMobilePersistence { get; set; }
        public static IImaapSyncService? ImaapSyncService { get; set; }
        public static IUIThreadService? UIThreadService { get; set; }
        public static IMapBoxService? MapBoxService { get; set; }
        public static DateTime LastSyncedTime { get; set; }
        /// <summary>
        /// `OnResume` refreshes privileges and master data only while this is true; it starts
        /// false.
        /// </summary>
        public static bool IsReadyToGetPrivileage { get; set; } = false;
        public static Page? RootPage { get; set; }
        public static string UserId { get; set; } = string.Empty;
        /// <summary>
        /// Caches severity colours by lookup id, including misses stored as empty strings, so each
        /// id reaches the database at most once.
        /// </summary>
        private static IDictionary<long, string> severityColors = new Dictionary<long, string>();

        // #############################################################
        // Properties
        // #############################################################
        public static ILocalDataProvider Database
        {
            get
            {
                // The database is created on first access and reused afterwards. `RemoteService`
                // is passed in at that moment, so the first access has to come after `Initialise`
                // assigns it.
                if (database == null)
                {
                    database = new CrashDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "iMaapCrashDB_3.17.db3"), RemoteService);
                }
                return database;
            }
        }

        // #############################################################
        // Constructors
        // #############################################################
        private DateTime? lastTimeInvoked = DateTime.UtcNow;
        public App()
        {
            InitializeComponent();
            // Material is set up before `Initialise`, because `Initialise` can already build the
            // first page.
            Material.Init(this);
            Initialise();
        }

        public void Initialise()
        {
            // Order matters here: the REST service takes the auth service and the current common
            // API URL, and `RemoteService` must exist before `Database` is first read a few lines
            // down.
            AuthSvc = new AuthService(Log.Logger);
            var restService = new RestImaapService(Log.Logger, AuthSvc, Store.Config.CommonApiUrl);
            RemoteService = new RemoteService(restService);
            UIThreadService = new UIThreadService();
            GetConnectivity = new XFConnectivity();
            MapBoxService = new MapBoxService();
            // The auth service is initialised before any page choice, because `StartRegistered`
            // reads `AuthSvc.IsValid`.
            AuthSvc.Initialise();
            var localDataProvider = Database;

            /*Initialase the services for offile capabiliy*/
            /*Sync Service*/

            ImaapSyncService = new ImaapSyncService(GetConnectivity, Log.Logger, localDataProvider, restService, ImaapMobilePersistence);

            /*Local Persistence db (SQLite)*/
            var localPersistence = new ImaapLocalPersistence(localDataProvider, ImaapSyncService);

            /*Remote Persistence*/

            var remotePersistence = new ImaapRemotePersistence(restService);

            // The mobile persistence layer gets connectivity, the local and remote stores and the
            // sync service, and works through them.
            ImaapMobilePersistence = new ImaapMobilePersistence(GetConnectivity, localPersistence, remotePersistence, ImaapSyncService);

            // A device counts as registered only when tenant registration data is stored locally;
            // null sends it to the registration screen.
            var registrationData = Database.GetTenantRegistrationData();

            // Unregistered devices stop here. Registration goes on with StartRegistered, which
            // makes the message subscriptions once registration data exists.
            if (registrationData == null)
            {
                MainPage = new RegistrationScreen();
                return;
            }
            else
            {
                StartRegistered(registrationData);
            }
        }

        /// <summary>
        /// The start of a registered device: its settings, the first page and the app's message
        /// subscriptions.
        /// </summary>
        public void StartRegistered(ConfigurationData registrationData)
        {
            {
                // Store.Config is loaded from the stored registration first, so the pages created
                // below use the saved addresses before any refresh from the server.
                InitAppConfig(registrationData);
                if (GetConnectivity.IsConnected)
                {
                    // Runs in the background and does not delay the page choice below. If newer
                    // settings arrive, it saves them and later swaps in the login page.
                    UpdateTenantDetails(registrationData);
                }

                // If the user has a valid token that hasn't expired, we can bypass the Login page.
                if (AuthSvc.IsValid)
                {
                    // Component privileges come from the local database, so the main page can open
                    // without a server call.
                    Store.Components = Database.GetComponentPrivileges();
                    RootPage = new MainPage(null);
                    MainPage = RootPage;
                }
                else
                {
                    // if User Does not have a authenciation token
                    // We must first check that the Id server is up and running and the user has connectivity before proceeding
                    var idService = new IDAuthenticationService();
                    if (GetConnectivity.IsConnected && idService.IsIDServiceAvailable())
                    {
                        MainPage = new LoginPage(showExpiredInfo: false);
                    }
                    else
                    {
                        // Privileges are still loaded from the local database so that the error
                        // page has them, even though no login was possible.
                        Store.Components = Database.GetComponentPrivileges();
                        MainPage = new LoginErrorPage();
                    }
                }
            }

            // Subscriptions are made only on this registered path; `SetMainPageAsRootPage`
            // replaces the main page whenever the launch event is sent.
            MessagingCenter.Subscribe<object>(this, EVENT_LAUNCH_MAIN_PAGE, SetMainPageAsRootPage);
            MessagingCenter.Subscribe<object, bool>(this, EVENT_SESSION_EXPIRED_EXCEPTION, async (sender, arg) =>
            {
                // Throttles repeated expiry events. For example, an event at t=0 passes, because
                // the initial value is the construction time, and sets the mark to t=5. An event
                // at t=3 is then ignored, and one at t=6 is handled again.
                if (lastTimeInvoked!.Value.Ticks < DateTime.UtcNow.Ticks)
                {
                    lastTimeInvoked = DateTime.UtcNow.AddSeconds(5);
                    // The token is cleared before the login page is shown, so the next start does
                    // not bypass login with the expired token.
                    await AuthSvc.ClearToken();
                    SetLoginPageAsRootPage(hasSessionExpired: arg);
                }
            });
        }

        public void UpdateTenantDetails(ConfigurationData tenantDetails)
        {
            // Runs off the calling thread; the caller returns before the request completes.
            Task.Run(async () =>
            {
                // A fresh authorization value is built for each request, because it embeds the
                // current time.
                var encryptedKey = TenantAuthorizationKey();
                var payLoad = new
                {
                    tenantDetails.EmailId,
                    tenantDetails.TenantCode,
                    tenantDetails.DateTime
                };

                var request = new ELVITRO.Software.Data.Shared.RequestDto<object>
                {
                    Data = payLoad,
                };

                // Only a response carrying data changes anything; with null data the stored
                // settings and the current page stay as they are.
                var response = await RemoteService.GetLatestTenantDetails(request, "TenantRegisterationAuthorization", encryptedKey);
                if (response.Data != null)
                {
                    ResetApplicationConfig(response.Data, tenantDetails.EmailId, tenantDetails.TenantCode);
                }
            });
        }

        /// <summary>
        /// The tenant service's authorization header value.
        /// </summary>
        public static string TenantAuthorizationKey()
        {
            // Whole seconds since the Unix epoch are appended to a fixed prefix, and the result is
            // AES-encrypted. The value therefore differs from one second to the next.
            long unixTime = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
            var key = $"<TENANT_APP_KEY>{unixTime}";
            return key.Encrypt(EncryptionAlgorithmExtensions.EncryptionType.AES);
        }

        private void ResetApplicationConfig(RegisterationResponseType latestConfig, string emailId, string tenantCode)
        {
            // Settings are saved before navigation, so the login page and later requests use the
            // new addresses.
            StoreApplicationConfig(latestConfig, emailId, tenantCode);
            NavigateToLoginPage();
        }

        /// <summary>
        /// Keeps the organisation's settings: its addresses in Store.Config and on the device, and
        /// its label texts.
        /// </summary>
        public static void StoreApplicationConfig(RegisterationResponseType latestConfig, string emailId, string tenantCode)
        {
            var newTenantDetails = new ConfigurationData();
            // Each address is written both to the live Store.Config and to the record saved on the
            // device, keeping the two in step.
            Store.Config.CommonApiUrl = newTenantDetails.CommonApiUrl = latestConfig.ApiUrls.CommonApiUrl;
            Store.Config.CrashApiUrl = newTenantDetails.CrashApiUrl = latestConfig.ApiUrls.CrashApiUrl;
            // The redirect address is fixed here rather than taken from the response.
            Store.Config.MobileRedirectUrl = newTenantDetails.MobileRedirectUrl = "https://app.example/AuthRedirect.html";
            Store.Config.IDServerUrl = newTenantDetails.IdServerUrl = latestConfig.ApiUrls.IdServerUrl;
            Store.Config.CollisionSketchUrl = newTenantDetails.CollisionSketchUrl = latestConfig.ApiUrls.CollisionSketchUrl;
            Store.Config.ImaapWebApplicationUrl = newTenantDetails.ImaapWebApplicationUrl = latestConfig.ApiUrls.ImaapWebApplicationUrl;
            newTenantDetails.EmailId = emailId;
            newTenantDetails.TenantCode = tenantCode;
            // The server's modification time becomes the stored DateTime, which
            // `UpdateTenantDetails` sends back on the next check.
            newTenantDetails.DateTime = latestConfig.ApiUrls.ModifiedOn;
            Database.SaveTenantData(newTenantDetails);
            Database.SaveStringConstants(latestConfig.Resources);
            // The cached label texts in Store are cleared so they no longer hold the previous
            // texts after the new resources are saved.
            Store.StringConstants = null;
        }

        private void NavigateToLoginPage()
        {
            Task.Run(async () =>
            {
                await UIThreadService.OnUIThreadAsync(async () =>
                {
                    // The alert is awaited, so the token is cleared and the page replaced only
                    // after the user dismisses it.
                    await UIThreadService.GetRootPage().DisplayAlert(ImaapMobile.Update, ImaapMobile.AppSettingsUpdated, ImaapMobile.Ok);
                });
                await AuthSvc.ClearToken();
                UIThreadService.SetMainPage(new LoginPage(showExpiredInfo: false));
            });
        }

        // #############################################################
        // Interface implementations
        // #############################################################
        protected override void OnStart()
        {
            try
            {
                Log.Debug("App Center SDK Key for iOS configured");
                Log.Debug("App Center SDK Key for Android configured");
                // App Center is started with analytics and crash reporting; any failure is logged
                // and does not stop the app.
                AppCenter.Start("ios=<APP_CENTER_IOS_SECRET>;" +
                       "android=<APP_CENTER_ANDROID_SECRET>;",
                       typeof(Analytics), typeof(Crashes));
            }
            catch (Exception ex)
            {
                Log.Error("App closed on start\n Message : " + ex.Message);
            }
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Nothing is refreshed offline or before `IsReadyToGetPrivileage` is set.
            if (GetConnectivity.IsConnected)
            {
                if (IsReadyToGetPrivileage)
                {
                    Task.Run(async () =>
                    {
                        try
                        {
                            // Privileges are fetched first; master data is updated only when the
                            // user has a role assigned. Any exception is logged and swallowed
                            // inside the background task.
                            var privilages = await Database.GetMobilePrivileges();

                            if (privilages.IsUserRoleAssigned)
                            {
                                await Database.UpdateMasterData();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"Message : {ex.Message} " + $"Stack Trace : {ex.StackTrace}");
                        }
                    });
                }
            }
            // Handle when your app resumes
        }

        private void SetLoginPageAsRootPage(bool hasSessionExpired = false)
        {
            // The main page is replaced through the UI thread service, since the message handler
            // calling this may not be on the UI thread.
            UIThreadService!.SetMainPage(new LoginPage(hasSessionExpired));
        }

        private void SetMainPageAsRootPage(object sender)
        {
            // `RootPage` and `MainPage` are set together, so `RootPage` refers to the page on
            // screen.
            RootPage = new MainPage(null);
            MainPage = RootPage;
        }

        public static void ClickAnimationEffect(View? layout)
        {
            if (layout != null)
            {
                // Each animation frame sets the fixed highlight colour. Over 100 ms at 16 ms per
                // frame, that is about six updates.
                Animation animation = new Animation(v =>
                {
                    layout.BackgroundColor = Color.FromHex("364662");
                }, 0, 100);
                var mainPage = Application.Current.MainPage;
                // The main page owns the animation under a fixed name. The finish callback
                // restores a transparent background, and the repeat callback returns false, so it
                // runs once.
                animation.Commit(mainPage, "click_animation", 16, 100, Easing.Linear, (v, c) =>
                {
                    layout.BackgroundColor = Color.Transparent;
                },
                () => false);
            }
        }

        public static string GetSeverityColor(long id)
        {
            // A cached id returns at once. For example, the first call for id 7 reads the lookup
            // detail and caches its colour, and every later call for 7 returns that cached value.
            if (severityColors.ContainsKey(id))
            {
                return severityColors[id];
            }
            var lookupDetail = Database.GetLookupDetailById(id);
            if (lookupDetail != null)
            {
                severityColors.Add(id, lookupDetail.ValueColorCode);
                return lookupDetail.ValueColorCode;
            }
            // An unknown id is cached as empty, so repeated calls for it do not query the database
            // again.
            severityColors.Add(id, string.Empty);
            return string.Empty;
        }

        private void InitAppConfig(ConfigurationData tenantDetails)
        {
            // Copies the stored tenant addresses into the live configuration that the services
            // read.
            Store.Config.CommonApiUrl = tenantDetails.CommonApiUrl;
            Store.Config.CrashApiUrl = tenantDetails.CrashApiUrl;
            Store.Config.IDServerUrl = tenantDetails.IdServerUrl;
            Store.Config.ImaapWebApplicationUrl = tenantDetails.ImaapWebApplicationUrl;
            Store.Config.MobileRedirectUrl = tenantDetails.MobileRedirectUrl;
            Store.Config.CollisionSketchUrl = tenantDetails.CollisionSketchUrl;
        }

        /// <summary>
        /// These helpers forward to the UI thread service and assume `Initialise` has already
        /// created it.
        /// </summary>
        public static Page GetRootPage() => UIThreadService!.GetRootPage();
        public static void ShowNormalAlert(string title, string message, Page mainPage) => UIThreadService!.ShowNormalAlert(title, message, mainPage);
        public static Task ShowSnackbar(string message, int duration = 5000) => UIThreadService!.ShowSnackbar(message, duration);
        public static INavigation GetCurrentNavigation(bool fromRoot = true) => UIThreadService!.GetCurrentNavigation(fromRoot);
        public static void RunAnonymousMethod(Action action) => UIThreadService!.RunAnonymousMethod(action);
    }
}
