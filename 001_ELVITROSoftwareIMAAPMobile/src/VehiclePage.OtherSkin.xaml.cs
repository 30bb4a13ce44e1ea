/*
 * Code-behind for a vehicle page: it sends the hardware back button to the bound view model's
 * warning command and scrolls the main view to the top on a details click.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Resources;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclePage : ContentPage
    {
        public VehiclePage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // A BindingContext that is not a VehicleViewModel makes this cast throw.
            if (((VehicleViewModel)BindingContext).ShowWarningOnBackCommand.CanExecute(null))
                ((VehicleViewModel)BindingContext).ShowWarningOnBackCommand.Execute(null);

            // Returning true marks the press as handled, so the page never pops itself here.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        void OnMoreDetailsClicked(System.Object sender, System.EventArgs e)
        {
            if (svMain != null)
            {
                // The scroll is not awaited, so the handler returns before the animation ends.
                svMain.ScrollToAsync(0, 0, true);
            }
        }
    }
}
