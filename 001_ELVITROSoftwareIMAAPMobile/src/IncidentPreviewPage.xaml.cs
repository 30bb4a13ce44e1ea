/*
 * Previews a crash record: the constructor binds a CrashPreviewViewModel for the given id, and
 * each appearance loads master data, then the incident details.
 */
using System.Threading.Tasks;
using Serilog;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentPreviewPage : ContentPage
    {
        public IncidentPreviewPage(long crashRecordId = 0)
        {
            this.InitializeComponent();
            // An id of 0, the default, is passed to the view model unchanged.
            base.BindingContext = new CrashPreviewViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.Database, crashRecordId, App.ImaapMobilePersistence);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.RenderComponents();
            // Runs on a thread-pool task so OnAppearing returns at once; the details are bound
            // only after the master-data check completes.
            Task.Run(async () =>
            {
                await App.Database.CheckAndLoadArfMasterData();
                await (base.BindingContext as CrashPreviewViewModel).BindIncidentDetails();
            });
        }

        private void RenderComponents()
        {
        }
    }
}
