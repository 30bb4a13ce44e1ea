/*
 * Shows a dashboard page whose view model is built from app-wide services, after flagging that
 * privileges may now be fetched. Each time the page appears it styles the hosting navigation bar
 * and shows or hides sections by privilege and by each section's Show flag. It then loads lookup
 * details on a background task before populating the view model and requesting an app update
 * check. Leaving by the back button needs a second press while the exit window is open.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Dashboard : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// True only while the exit window is open after a first back press; a second press then
        /// falls through to default back handling.
        /// </summary>
        bool canExit;
        
        /// <summary>
        /// Hex colour without a leading '#', as passed to Color.FromHex.
        /// </summary>
        readonly string barBackgroundColor = "131420";

        public Dashboard()
        {
            InitializeComponent();
            App.IsReadyToGetPrivileage = true;
            BindingContext = new ViewModels.DashboardViewModel(App.UIThreadService, App.GetConnectivity, Serilog.Log.Logger, Xamarin.Forms.MessagingCenter.Instance, App.RemoteService, App.ImaapMobilePersistence, App.ImaapSyncService, App.Database);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Parent as NavigationPage).BarBackgroundColor = Color.FromHex(barBackgroundColor);
            (Parent as NavigationPage).IconImageSource = "imaap_titleicon.png";
            RenderComponents();
            // Lookup details are awaited first so initial data is populated after them; exceptions
            // are only logged because this task is never awaited.
            Task.Run(async () =>
            {
                try
                {
                    await App.Database.CheckAndLoadLookupDetails();
                    ((ViewModels.DashboardViewModel)BindingContext).PopulateInitialData();
                    ((ViewModels.DashboardViewModel)BindingContext).RequestForAppUpdate();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error($"Error Message : {ex.Message}\n Stack Trace : {ex.StackTrace}");
                };
            });
        }

        void OnNotificationItemTapped(object sender, EventArgs e)
        {
            App.ClickAnimationEffect(sender as StackLayout);
        }
        protected override bool OnBackButtonPressed()
        {
            if (canExit)
            {
                return false;
            }

             // The window stays open until the snackbar call finishes plus a further 2000 ms
             // delay.
             Task.Run(async () =>
             {
                 this.canExit = true;
                 await XF.Material.Forms.UI.Dialogs.MaterialDialog.Instance.SnackbarAsync(global::ELVITRO.Software.IMAAPMobile.Resources.ImaapMobile.AppExitConfirmationMessage, 2750);
                 await Task.Delay(2000);
                 this.canExit = false;
             });

            // Returning true consumes the first press so the page stays.
            return true;
        }

        void RenderComponents()
        {
            // The footer tab is hidden on the UI thread when the privilege list lacks its name.
            if (!Store.Components.Contains(ComponentPrivilege.FooterTab.ToString()))
            {
                App.UIThreadService.RunAnonymousMethod(() => {
                    footerTab.IsVisible = false;
                });
            }
            // Latest incidents start only when recent crashes are not shown; route risk data is
            // checked independently.
            if (recentCrashes.Show)
            {
                recentCrashes.OnAppearing(this);
            }
            else if (latestIncidents.Show)
            {
                latestIncidents.OnAppearing(this);
            }
            if(routeRiskData.Show)
            {
                routeRiskData.OnAppearing(this);
            }
        }
    }
}
