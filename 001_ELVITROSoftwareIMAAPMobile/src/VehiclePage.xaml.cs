/*
 * Vehicle entry page that builds its field repeaters' templates in code and binds a
 * VehicleViewModel built from app-wide services and the crash record, vehicle index and navigation
 * flags it is given. Lifecycle events hand off to the view model: it subscribes on appearing and
 * unsubscribes on disappearing.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiclePage : ContentPage
    {
      public bool IsNewRecord { get; set; } = true;

      public VehiclePage(long crashRecordId = 0,long vehicleIndex = 0,
       bool isEditMode = false,bool isNavigationFromPreview = false)
      {
          InitializeComponent();
          BindableLayout.SetItemTemplate(mandatoryFieldsRepeater, CreateMandatoryFieldTemplate());
          BindableLayout.SetItemTemplate(nonMandatoryFields, LoadDataTemplate());
          BindingContext = new VehicleViewModel(App.UIThreadService,App.GetConnectivity,
          Log.Logger,MessagingCenter.Instance,App.RemoteService,App.Database,App.ImaapMobilePersistence,
          crashRecordId,vehicleIndex,isEditMode,isNavigationFromPreview);
      }

      protected override void OnAppearing()
        {
            base.OnAppearing();
   
            // Runs off the UI thread; master data is awaited first so event subscription and the
            // view model's OnAppearing run after it has loaded.
            Task.Run(async () =>
            {
                await App.Database.CheckAndLoadArfMasterData();
                (BindingContext as VehicleViewModel).SubscribeEvents();
                    
                await (BindingContext as VehicleViewModel).OnAppearing();
            });
        }

      private void OnMoreDetailsClicked(object sender,EventArgs e)
      {
          svMain.ScrollToAsync(lblMoreDetails,ScrollToPosition.Start,true);
      }

      protected override bool OnBackButtonPressed()
      {
          // Returning true consumes the back press, keeping the page open while the view model
          // shows its warning.
          if((BindingContext as VehicleViewModel).ShowAlertOnExitInVehicle)
          {
            (BindingContext as VehicleViewModel).ShowWarningOnBackCommand.Execute(null);
            return true;
          }
          else
          {
           return base.OnBackButtonPressed();
          }
      }

      protected override void OnDisappearing()
      {
         base.OnDisappearing();
         (BindingContext as VehicleViewModel).UnsubscribeEvents();
      }
    
    }
}
