/*
 * Popup page that searches and picks a route risk for the bound RouteRisksPlotViewModel. Typing
 * asks the view model to filter, and picking a row runs its show command and then closes the
 * popup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchRouteRiskFeature : PopupPage
    {
        CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Write-only; it sets BindingContext, which both handlers read back. Without it, typing
        /// filters nothing.
        /// </summary>
        public RouteRisksPlotViewModel ViewModel { set { BindingContext = value; } }

        public SearchRouteRiskFeature()
        {
            InitializeComponent();

            this.etyFeature.Text = string.Empty;
        }

        private void OnBackClickedHandler(Object sender, EventArgs e)
        {
            App.UIThreadService.CloseModal(true);
        }

        private void OnRouteRiskSelectedSelectedHandler(Object sender, SelectedItemChangedEventArgs e)
        {
            if (this.BindingContext is RouteRisksPlotViewModel VmContext)
            {
                // The `as` cast passes null when the row is not a RouteRiskMasterViewType.
                VmContext.ShowRouteRisksCommand.Execute(e.SelectedItem as RouteRiskMasterViewType);
            }

            // Closes even when no view model is bound.
            App.UIThreadService.CloseModal(true);
        }

        private void OnTextChangedHandler(Object sender, TextChangedEventArgs e)
        {
            // Example: "Route A " becomes "routea".
            string keyword = e.NewTextValue.ToLower().Trim().Replace(" ", "");
            // Filtering runs on a thread-pool task, so the text handler returns at once.
            Task.Factory.StartNew(async () =>
            {
                if (this.BindingContext is RouteRisksPlotViewModel VmContext)
                {
                    VmContext.PopulateRouteRiskFeature(keyword);

                    return;
                }

            }, cts.Token).ConfigureAwait(false);
        }


    }
}
