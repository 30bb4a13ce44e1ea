/*
 * Code-behind for a XAML page whose only behavior is building its compiled layout when
 * constructed.
 */
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessDeniedPage : ContentPage
    {
        public AccessDeniedPage()
        {
            // Without this call, the XAML-declared controls are never created.
            InitializeComponent();
        }
    }
}
