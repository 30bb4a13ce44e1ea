/*
 * Builds the page from its compiled XAML, binds it to a view model made from the app's shared
 * services, and then shows the localized error text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.ViewModels;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnAuthorizedPage : ContentPage
    {
        public UnAuthorizedPage()
        {
            InitializeComponent();

            // The view model takes the global Serilog logger and the default MessagingCenter.
            BindingContext = new UnAuthorizedViewModel(
                                        uiService: App.UIThreadService,
                                        connectivity: App.GetConnectivity,
                                        logger: Serilog.Log.Logger,
                                        messagingCenter: MessagingCenter.Instance,
                                        remoteService: App.RemoteService);

            // This label comes from the XAML, so InitializeComponent must run before this line
            // sets its text.
            lblUnAuthError.Text = IMAAPMobile.Resources.ImaapMobile.Message_UnAuthError;
        }
    }
}
