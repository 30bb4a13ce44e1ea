/*
 * Signs the user out through the identity server's end-session endpoint, loaded in a web view, and
 * then returns to the login screen. When the page appears, a background task checks whether the
 * auth service holds a valid session. If it does, the logout URL is built on the main thread and
 * loaded into wvLogout. If not, an alert is shown, the app resets to the dashboard and announces
 * that selection over MessagingCenter. A successful web navigation clears the token and shows the
 * login page.
 */
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutPage : ContentPage
    {
        /// <summary>
        /// Null until the catch block in Logout creates it; GotoLoginPage cancels it so the delayed
        /// fallback skips its own navigation.
        /// </summary>
        CancellationTokenSource cts;
        /// <summary>
        /// The path is appended with no separator, so IDServerUrl must end in a slash for the
        /// endpoint to resolve.
        /// </summary>
        private RequestUrl LogoutRequestUrl => new RequestUrl(Store.Config.IDServerUrl + "connect/endsession");

        public LogoutPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // IsValid is read off the UI thread, so both branches marshal back to the main thread
            // before touching UI.
            Task.Run(() =>
            {
                if (App.AuthSvc.IsValid)
                {
                    Device.BeginInvokeOnMainThread(Logout);
                }
                else
                {
                    App.UIThreadService.RunAnonymousMethod(async () =>
                    {
                        await DisplayAlert(IMAAPMobile.Resources.ImaapMobile.TitleServerError, IMAAPMobile.Resources.ImaapMobile.Message_ServerError, IMAAPMobile.Resources.ImaapMobile.Ok);
                        App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
                        MessagingCenter.Send<object, MasterPageItem>(this, "PAGE_SELECTED", new MasterPageItem
                        {
                            Title = IMAAPMobile.Resources.ImaapMobile.TitleDashboard,
                            IconSource = IMAAPMobile.Resources.ImaapMobile.IconDashboard,
                            Selected_IconSource = IMAAPMobile.Resources.ImaapMobile.IconDashboard_Selected,
                            IsSelected = true,
                            TargetType = typeof(Dashboard)
                        });
                    });
                }
            });
        }

        private void Logout()
        {
            try
            {
                var @params = new Dictionary<string, string>
                {
                    { "id_token_hint" , App.AuthSvc.AuthResponse?.AccessToken ?? string.Empty},
                    { "post_logout_redirect_uri" , Store.Config.IDServerUrl + "Identity/Account/Logout" }
                };
                // Assigning Source starts navigation; completion is handled in OnNavigated.
                wvLogout.Source = new UrlWebViewSource
                {
                    Url = LogoutRequestUrl.Create(@params)
                };
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error("Message : " + ex.Message);
                Task.Run(async () =>
                {
                    // Gives the user ten seconds before falling back to the login page.
                    await Task.Delay(10000).ConfigureAwait(false);
                    if (!cts.IsCancellationRequested)
                    {
                        GotoLoginPage();
                    }
                    else
                    {
                        cts.Dispose();
                    }
                }, (cts = new CancellationTokenSource()).Token);
            }
        }

        private void GotoLoginPage()
        {
            try
            {
                // Clears the token first so the login page starts without a session.
                App.AuthSvc.ClearToken();
                cts?.Cancel();
                cts?.Dispose();
                App.UIThreadService.SetMainPage(new LoginPage(false));
            }
            catch (Exception ex)
            {
                Serilog.Log.Fatal(ex, "");
            }
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // On timeout or failure the user stays on this page after the alert; any other result
            // completes the logout.
            if (e.Result == WebNavigationResult.Timeout || e.Result == WebNavigationResult.Failure)
            {
                await DisplayAlert(IMAAPMobile.Resources.ImaapMobile.TitleServerError, IMAAPMobile.Resources.ImaapMobile.Message_ServerError, IMAAPMobile.Resources.ImaapMobile.Ok);
                return;
            }

            GotoLoginPage();
        }

    }
}
