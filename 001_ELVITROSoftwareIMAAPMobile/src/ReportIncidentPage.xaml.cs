/*
 * Code-behind for an incident report page. It binds a CrashPrimaryViewModel built from app-wide
 * services and an optional crash record id. It asks for location permission on iOS and Android,
 * then loads master data in the background before binding crash details. Tap handlers focus
 * pickers, appearance toggles the view model's cancellation command, and choosing an area
 * repopulates the dependent sub-area picker.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportIncidentPage : ContentPage
    {

        public ReportIncidentPage(long crashRecordId = 0)
        {
            InitializeComponent();
            BindingContext = new CrashPrimaryViewModel(App.UIThreadService, App.GetConnectivity, Log.Logger, MessagingCenter.Instance, App.RemoteService, App.Database, App.ImaapMobilePersistence, crashRecordId);
            // Permission is requested only when the id is zero or below, which is also the default
            // value.
            if (crashRecordId <= 0)
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    DependencyService.Get<IPermissionService>().RequestLocationPermission();
                }

                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IPermissionService>().RequestLocationPermission();
                }
            }


            // The task is not awaited, so the constructor returns before details are bound.
            // BindCrashDetails runs only after CheckAndLoadArfMasterData completes, and it runs
            // off the UI thread.
            Task.Run(async () => 
            {
                await App.Database.CheckAndLoadArfMasterData();
                ((CrashPrimaryViewModel)BindingContext).BindCrashDetails();
            });
        }

        void OpenDatePicker(object sender, System.EventArgs e)
        {
            crashDatePicker.Focus();
        }

        void OpenTimePicker(object sender, System.EventArgs e)
        {
            crashTimePicker.Focus();
        }
        /// <summary>
        /// The same command gets true here and false in OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            ((CrashPrimaryViewModel)BindingContext).CancellationTokenCommand.Execute(true);
        }

        protected override void OnDisappearing()
        {
            ((CrashPrimaryViewModel)BindingContext).CancellationTokenCommand.Execute(false);
        }
        protected override bool OnBackButtonPressed()
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
            // Returning true suppresses the default back navigation; the dashboard reset replaces
            // it.
            return true;
        }


        void OpenSeverityLevelPicker(object sender, System.EventArgs e)
        {
            severityLevel.Focus();
        }

        void OpenTestBedAreaPicker(object sender, System.EventArgs e)
        {
            testBedAreaPicker.Focus();
        }

        void OpenTestBedSubAreaPicker(object sender, System.EventArgs e)
        {
            testBedSubAreaPicker.Focus();
        }
        void TestBedAreaChanged(object sender, EventArgs e)
        {
            var selectedTestBedArea = ((Picker)sender).SelectedItem as LookupDetail;
            // A cleared selection or a non-LookupDetail item gives null here, so the sub-area
            // picker is left unchanged.
            if (selectedTestBedArea == null)
                return;
            ((CrashPrimaryViewModel)BindingContext).PopulateDependentPicker(selectedTestBedArea.Id);
        }


    }
}
