/*
 * Screen for adding or editing a route risk record. A positive id means edit and zero or less
 * means add. The constructor builds the view model from app-wide services, asks for location
 * permission only when adding, then binds the record's data. Later page events hand work to that
 * view model.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRouteRiskFeaturePage : ContentPage
    {
        public AddRouteRiskFeaturePage(long routeRiskDataId = 0)
        {
            InitializeComponent();

            // With the default id of 0 the page shows the add title; any id above 0 shows the edit
            // title.
            Title = routeRiskDataId > 0 ? ImaapMobile.TitleEditRouteRisk : ImaapMobile.TitleAddRouteRiskFeature;

            BindingContext = new AddRouteRiskFeatureViewModel(
                App.UIThreadService,
                App.GetConnectivity,
                Serilog.Log.Logger,
                MessagingCenter.Instance,
                App.RemoteService,
                App.Database,
                App.ImaapMobilePersistence,
                routeRiskDataId);

            // Permission is asked only for new records; the iOS and Android branches make the same
            // call.
            if (routeRiskDataId <= 0)
            {
                if (Device.RuntimePlatform == "iOS")
                    DependencyService.Get<IPermissionService>().RequestLocationPermission();

                if (Device.RuntimePlatform == "Android")
                    DependencyService.Get<IPermissionService>().RequestLocationPermission();
            }

            ((AddRouteRiskFeatureViewModel) this.BindingContext).BindRouteRiskData();
        }

        /// <summary>
        /// Showing the page passes true to the view model's cancellation command; leaving it passes
        /// false.
        /// </summary>
        protected override void OnAppearing()
        {
            ((AddRouteRiskFeatureViewModel) this.BindingContext).CancellationTokenCommand.Execute(true);
        }

        protected override void OnDisappearing()
        {
            ((AddRouteRiskFeatureViewModel) this.BindingContext).CancellationTokenCommand.Execute(false);
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the normal back navigation, so the app resets to a new
            // Dashboard instead.
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
            return true;
        }

        private void OpenRouteRiskFeaturePicker(object sender, EventArgs e)
        {
            routeRiskFeaturePicker.Focus();
        }

        private void FeatureSelectedIndexChanged(object sender, EventArgs e)
        {
            ((AddRouteRiskFeatureViewModel) this.BindingContext).SetRouteRiskFeature();
        }
    }
}
