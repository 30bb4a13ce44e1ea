/*
 * Popup page for picking an incident location: it builds its view model from app-wide services,
 * puts focus in the search field when shown, and passes a tapped result to the view model to show
 * on the map.
 */
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentLocationPopup : PopupPage
    {
        public IncidentLocationPopup()
        {
            InitializeComponent();
            BindingContext = new IncidentLocationViewModel(App.UIThreadService,
                App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.MapBoxService);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            searchLocationText.Focus();
        }

        /// <summary>
        /// The list's selected item is cast to Feature, so the list must be bound to Feature items.
        /// </summary>
        private void LocationSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as IncidentLocationViewModel).ShowSelectedLocationOnMap((Feature)e.SelectedItem);
        }
    }
}
