/*
 * Code-behind for a casualty page that builds a CasualtyViewModel from the app's shared services
 * and the given record identifiers, then forwards lifecycle, back-button and picker events to it.
 * Events are subscribed after master data loads when the page appears, and unsubscribed when it
 * disappears.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class CasualtyPage : ContentPage
    {
        public bool IsNewRecord { get; set; } = true;

        public CasualtyPage(long crashRecordId = 0, long casualtyIndex = 0, bool isEditMode = false, bool isNavigationFromPreview = false)
        {
            InitializeComponent();

            BindingContext = new ViewModels.CasualtyViewModel(App.UIThreadService, App.GetConnectivity, Serilog.Log.Logger, MessagingCenter.Instance,
                App.RemoteService, App.Database, App.ImaapMobilePersistence, crashRecordId, casualtyIndex, isEditMode, isNavigationFromPreview);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on a thread-pool task that is not awaited, so OnAppearing returns before master
            // data loads and the view model's OnAppearing runs.
            System.Threading.Tasks.Task.Run(async () =>
            {
                await App.Database.CheckAndLoadArfMasterData();

                (BindingContext as ViewModels.CasualtyViewModel).SubscribeEvents();
                await (BindingContext as ViewModels.CasualtyViewModel).OnAppearing();
            });
        }

        private void OnMoreDetailsClicked(object sender, EventArgs e)
        {
            svMain.ScrollToAsync(lblMoreDetails, ScrollToPosition.Start, true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press and lets the view model's warning command
            // handle it; otherwise default navigation proceeds.
            if ((BindingContext as ViewModels.CasualtyViewModel).ShowAlertOnExitInCasualty)
            {
                (BindingContext as ViewModels.CasualtyViewModel).ShowWarningOnBackCommand.Execute(null);
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // A null selection, such as a cleared picker, is ignored rather than sent to the
            // command.
            if ((sender as Picker)?.SelectedItem != null)
            {
                (BindingContext as ViewModels.CasualtyViewModel).SelectAssociatedVehicleCommand.Execute((sender as Picker).SelectedItem);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            (BindingContext as ViewModels.CasualtyViewModel).UnsubscribeEvents();
        }
    }
}
