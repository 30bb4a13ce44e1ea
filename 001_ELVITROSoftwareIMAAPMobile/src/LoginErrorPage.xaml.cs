/*
 * Shows a login-failure page bound to a view model built from app services, offering offline login
 * only when a stored auth response exists. While visible, it tracks connectivity: Internet access
 * hides the offline button, and losing it shows the button again if a stored response exists.
 */
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Pages;
using Serilog;
using ELVITRO.Software.IMAAPMobile.ViewModels;

namespace ELVITRO.Software.IMAAPMobile
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginErrorPage : ContentPage
    {
        #region Public Properties
        /// <summary>
        /// Reads the database on every access, so it reflects whatever response is stored at that
        /// moment.
        /// </summary>
        public bool CanGoOffline
        {
            get
            {
                return App.Database.GetLastAuthResponse() != null; 
            }
        }
        #endregion
        public LoginErrorPage()
        {
            InitializeComponent();
            BindingContext = new LoginErrorViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance,App.RemoteService,App.AuthSvc);
            lblServerError.Text = IMAAPMobile.Resources.ImaapMobile.Message_ServerError;
            if (!CanGoOffline)
            {
                btnOfflineLogin.IsVisible = false;
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
           
            // Unsubscribed in OnDisappearing, so the static event stops calling into this page
            // once it is hidden.
            Xamarin.Essentials.Connectivity.ConnectivityChanged += this.Connectivity_ConnectivityChanged;
        }

        protected override void OnDisappearing(){
            base.OnDisappearing();
            Xamarin.Essentials.Connectivity.ConnectivityChanged -= this.Connectivity_ConnectivityChanged;
        }

        private void Connectivity_ConnectivityChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
          if (e.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet)
          {
            btnOfflineLogin.IsVisible = false;
            return;
          }

        
          // Without a stored response the button keeps its current visibility.
          if (CanGoOffline)
          {
            btnOfflineLogin.IsVisible = true;
          }
        }
    }
}
