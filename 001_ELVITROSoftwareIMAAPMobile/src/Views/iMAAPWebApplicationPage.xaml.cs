/*
 * Shows the configured web application in a web view, opened from a URL built with the stored
 * access token whenever the page appears while online. Reaching the logout path clears the token
 * and returns to login, while the app button and the back button both reset to the dashboard.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IdentityModel.Client;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class iMAAPWebApplicationPage : ContentPage
    {
        public string Url { get; set; }
        public iMAAPWebApplicationPage()
        {
            InitializeComponent();
            Url = Store.Config.ImaapWebApplicationUrl;
        }

        protected override void OnAppearing()
        {
            if (App.GetConnectivity.IsConnected)
            {
                // When offline nothing is loaded, so the web view is left as it was.
                HtmlWithLocalContent();
            }
        }

        void HtmlWithLocalContent()
        {
            var requestUrl = new RequestUrl(Url);

            var auth_response = App.Database.GetAuthResponse();

            // RequestUrl.Create adds these pairs to Url as a query string, so they travel in the
            // URL rather than as HTTP headers; with no stored auth response the token value is
            // null.
            var headers = new Dictionary<string, string>
            {
                { "x-app-client-token", "<APP_CLIENT_TOKEN>" },
                { "x-bif-private-token", auth_response?.AccessToken }
            };

            iMAAPWebView.Source = new UrlWebViewSource()
            {
                Url = requestUrl.Create(headers)
            };

            iMAAPWebView.IsVisible = true;

        }

        private void ImaapWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // Substring match, so any address containing the logout path triggers sign-out.
                if (e.Url.Contains("Identity/Account/Logout"))
                {
                    App.AuthSvc.ClearToken();
                    Application.Current.MainPage = new LoginPage(false);
                }
            }
            catch (Exception ex)
            {
                Log.Fatal("Exception occured in iMAAPWebView_Navigated. Exception message: {ExceptionMessage}", ex.Message);
            }

        }

        private void GoToApp(object sender, EventArgs e)
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
        }

        //Device back button disable 
        protected override bool OnBackButtonPressed()
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
            // Returning true consumes the press, so this page is not popped and is replaced by the
            // dashboard.
            return true;
        }
    }
}
