/*
 * Popup page that builds its view model from app-wide services and, each time it appears, awaits
 * the database's lookup-master check in the background before asking the view model to fill the
 * popup's fields.
 */
using Rg.Plugins.Popup.Pages;
using Serilog;
using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashSearchPage : PopupPage
    {
        public CrashSearchPage()
        {
            InitializeComponent();

            BindingContext = new CrashSearchViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // PopulatePopupFields runs only after that load completes, and on the same background
            // task, not the UI thread.
            Task.Run(async () =>
            {
                await App.Database.CheckAndLoadLookupMasters();
                (BindingContext as CrashSearchViewModel).PopulatePopupFields();
            });           
        }
    }
}
