/*
 * Shows recent crash records on the dashboard only when the store's component list contains this
 * panel's privilege name, loads them through the page's dashboard view model, and hands navigation
 * and row selection to the app's page service and the view model.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.ViewModels;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecentCrashesPanel : ContentView, IConditionalView
    {
        public RecentCrashesPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The check matches the enum member's name as a string, so stored entries must spell it
        /// exactly.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.RecentCrashesPanel.ToString());

        public void OnAppearing(Page page)
        {
            // The task is not awaited, so OnAppearing returns before loading finishes; if the
            // page's binding context is not a DashboardViewModel, nothing is loaded.
            Task.Run(async () =>
            {
                await (page.BindingContext as DashboardViewModel)
                    ?.PopulateRecentCrashesComponent();
            });
        }

        private void OnViewAllClicked(object sender, EventArgs e)
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new CrashRecordsPage());
        }

        /// <summary>
        /// Uses this panel's own binding context, whereas OnAppearing uses the page's.
        /// </summary>
        private void OnCrashRecordSelected(object sender, SelectedItemChangedEventArgs e)
        {
            (this.BindingContext as DashboardViewModel)
                ?.SelectCrashRecordCommand.Execute(e.SelectedItem);
        }
    }
}
