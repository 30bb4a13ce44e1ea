/*
 * Dashboard panel of recent incidents, shown only when the stored component privileges include it;
 * appearing starts a background load on the page's dashboard view model, and taps go to its
 * selection command.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LatestIncidents : ContentView, IConditionalView
    {
        public LatestIncidents()
        {
            InitializeComponent();
            // Adding an incident needs both privileges; either one alone hides the button.
            addIncidentBtn.IsVisible = Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString()) && Store.Components.Contains(ComponentPrivilege.CrashDetailsPage.ToString());
        }


        public bool Show => Store.Components.Contains(ComponentPrivilege.LatestIncidentsPanel.ToString());

        public void OnAppearing(Page page)
        {
            // The task is discarded, so OnAppearing returns without waiting for the load.
            _ = System.Threading.Tasks.Task.Run(async () => await (page.BindingContext as ViewModels.DashboardViewModel)?.PopulateLatestIncidentComponent());
        }

        private void OnIncidentSelectedHandler(object sender, SelectedItemChangedEventArgs e)
        {
            (BindingContext as ViewModels.DashboardViewModel)?.IncidentSelectedCommand.Execute(e.SelectedItem);
        }
    }



}
