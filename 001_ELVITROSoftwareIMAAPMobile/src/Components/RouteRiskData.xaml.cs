/*
 * Shows route-risk data on the dashboard only when the stored component privileges allow it,
 * starts loading that data through the page's DashboardViewModel when the page appears, and passes
 * a selected item's id to that view model's select command.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Helpers;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteRiskData : ContentView, IConditionalView
    {
        public RouteRiskData()
        {
            InitializeComponent();
        }
        public bool Show
        {
            get
            {
                // Privileges are kept as strings, so the enum value is matched by its name.
                return Store.Components.Contains(ComponentPrivilege.ListRouteRiskData.ToString());
            }
        }

        public void OnAppearing(Page page)
        {
            // The load runs on a pool thread and is not awaited, so OnAppearing returns at once.
            Task.Run(async () => await (page.BindingContext as DashboardViewModel)?.PopulateRouteRiskData());
        }

        private void OnRouteRiskSelectedHandler(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as DashboardViewModel)?.SelectRouteRiskDataCommand.Execute(((RouteRiskViewType)e.SelectedItem).RouteRiskDataId);
        }
    }
}
