/*
 * Hosts the screen for entering a crash record, either a new one (id zero or less) or an existing
 * one selected by its id. The constructor wires a view model to the app's shared services, and for
 * a new record may show a declaration popup and asks for location permission. It then loads master
 * data in the background and binds the crash details. Page visibility toggles the view model's
 * cancellation command, and the back button returns to the dashboard.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashPrimaryPage : ContentPage
    {
        public CrashPrimaryPage(long crashRecordId = 0)
        {
            InitializeComponent();

            BindingContext = new CrashPrimaryViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.Database, App.ImaapMobilePersistence, crashRecordId);

            // Only a new record gets the disclaimer popup and the location permission request.
            if (crashRecordId <= 0)
            {
                bool isDisclaimerPopupEnabled = false;
                // Waits synchronously for the stored setting. A value that does not parse as a
                // boolean leaves the popup disabled.
                _ = bool.TryParse(App.Database.GetApplicationSettingByKey("IS_DISCLAIMER_POPUP_ENABLED_IN_ARF").Result.ToLower(), out isDisclaimerPopupEnabled);
                if (isDisclaimerPopupEnabled)
                {
                    var declarationPopup = Rg.Plugins.Popup.Services.PopupNavigation.Instance;
                    declarationPopup.PushAsync(new DeclarationPage(1, 0, 0));

                    // One-shot handler: it closes the popup if one is still stacked, then
                    // unsubscribes so later messages are ignored.
                    MessagingCenter.Subscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION", (sender) =>
                    {
                        if (declarationPopup.PopupStack.Count > 0)
                        {
                            declarationPopup.PopAsync();
                        }
                        MessagingCenter.Unsubscribe<Object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION");
                    });
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    _ = Task.Run(() =>
                     {
                         DependencyService.Get<IPermissionService>().RequestLocationPermission();
                     }).ConfigureAwait(true);
                }
                else
                {
                    DependencyService.Get<IPermissionService>().RequestLocationPermission();
                }
            }
            // Crash details are bound only after the master data load finishes, so bindings see
            // the loaded data.
            _ = Task.Run(async () =>
            {
                await App.Database.CheckAndLoadArfMasterData();
                ((CrashPrimaryViewModel)BindingContext).BindCrashDetails();
            });
        }

        void OpenDatePicker(object sender, EventArgs e)
        {
            crashDatePicker.Focus();
        }

        void OpenTimePicker(object sender, EventArgs e)
        {
            crashTimePicker.Focus();
        }
        protected override void OnAppearing()
        {
            ((CrashPrimaryViewModel)BindingContext).CancellationTokenCommand.Execute(true);
        }

        protected override void OnDisappearing()
        {
            ((CrashPrimaryViewModel)BindingContext).CancellationTokenCommand.Execute(false);
        }
        protected override bool OnBackButtonPressed()
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
            // Returning true consumes the press, replacing the default back navigation with a
            // reset to the dashboard.
            return true;
        }
    }
}
