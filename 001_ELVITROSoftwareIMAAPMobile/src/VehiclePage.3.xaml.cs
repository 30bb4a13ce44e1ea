using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclePage : ContentPage
    {
    }
}
