/*
 * Wrapper page whose constructor loads its XAML and then at once pushes the web application page
 * onto its navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ELVITRO.Software.IMAAPMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class iMAAPWebAppPage : ContentPage
    {
        public iMAAPWebAppPage()
        {
            InitializeComponent();
            Navigation.PushAsync(new iMAAPWebApplicationPage());
        }

    }
}
