/*
 * Shows a list of route risk records through a RouteRisksPlotViewModel built from app-wide
 * services, and forwards page events to it: appearing runs OnInit, a feature change runs
 * ShowRouteRisksCommand, and the search bar opens a modal popup.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RouteRiskMapViewPage : global::Xamarin.Forms.ContentPage
    {
        public RouteRiskMapViewPage(List<Models.RouteRiskDataRecord> routeRisks)
        {
            InitializeComponent();
            BindingContext = new ViewModels.RouteRisksPlotViewModel(App.UIThreadService, App.GetConnectivity, Serilog.Log.Logger, Xamarin.Forms.MessagingCenter.Instance, App.RemoteService, App.Database, routeRisks);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModels.RouteRisksPlotViewModel)?.OnInit();
        }

        /// <summary>
        /// The null-conditional skips the command if BindingContext isn't a
        /// RouteRisksPlotViewModel.
        /// </summary>
        private void OnRouteRiskFeatureChanged(object sender, EventArgs e)
        {
            (BindingContext as ViewModels.RouteRisksPlotViewModel)?.ShowRouteRisksCommand.Execute(null);
        }        

        private void OnSearchBarClicked(object sender, EventArgs e)
        {
            // The popup gets this page's view model, so a search acts on the same state.
            var popupPage = new Components.SearchRouteRiskFeature()
            {
                ViewModel = BindingContext as ViewModels.RouteRisksPlotViewModel
            };

            App.UIThreadService.PushModal(popupPage, true);
        }
    }
}
