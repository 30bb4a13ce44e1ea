/*
 * Shows an about page whose XAML binds to the app version, and sends the hardware back button to a
 * new Dashboard.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : global::Xamarin.Forms.ContentPage
    {
        public string Version { get; set; } = AppInfo.Version.ToString();

        public AboutUsPage()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read Version.
            this.BindingContext = this;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling, so only the Dashboard call takes
            // effect.
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());

            return true;
        }
    }
}
