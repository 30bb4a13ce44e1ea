/*
 * Shows a preview of route risk data. Each constructor sets a RouteRiskPreviewViewModel, built
 * from app-wide services, as the binding context, and each appearance asks it to set the details.
 */
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteRiskPreviewPage : ContentPage
    {
        public RouteRiskPreviewPage(long routeRiskDataId)
        {
            InitializeComponent();

            BindingContext = new RouteRiskPreviewViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.Database, App.ImaapMobilePersistence,
                routeRiskDataId);
        }

        /// <summary>
        /// Same setup as the id constructor, but it passes 0 as the id together with the record
        /// itself.
        /// </summary>
        public RouteRiskPreviewPage(RouteRiskDataRecord routeRiskData)
        {
            InitializeComponent();

            BindingContext = new RouteRiskPreviewViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.Database, App.ImaapMobilePersistence,
                0, routeRiskData);
        }

        protected override void OnAppearing()
        {
            // The cast with ?. skips the details call when the binding context is not a
            // RouteRiskPreviewViewModel.
            base.OnAppearing();

            (BindingContext as RouteRiskPreviewViewModel)?.SetRouteRiskDataDetails();
        }
    }
}
