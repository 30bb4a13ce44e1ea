/*
 * Xamarin.Forms page for a secondary crash form, whose view model is built from app-wide services
 * plus a record id and edit flag. On appearing, master data is checked and loaded on a background
 * task, and only then does the view model subscribe to events and bind crash details. On
 * disappearing it unsubscribes. Back presses are intercepted while the view model asks for an exit
 * alert.
 */
using Serilog.Events;
using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashSecondaryPage : ContentPage
	{
		public bool IsNewRecord { get; set; } = true;
		public CrashSecondaryPage(long crashRecordId = 0, bool isEditMode = false)
        {
			InitializeComponent();
			// isEditMode picks the edit or add title resource.
			BindingContext = new CrashSecondaryViewModel(App.UIThreadService, App.GetConnectivity, Serilog.Log.Logger, Xamarin.Forms.MessagingCenter.Instance, App.RemoteService, App.Database, App.ImaapMobilePersistence, crashRecordId, isEditMode)
			{ Title = isEditMode ? IMAAPMobile.Resources.ImaapMobile.EditCrashSecondaryPageTitle : IMAAPMobile.Resources.ImaapMobile.AddCrashSecondaryPageTitle };
		}

		protected override void OnAppearing()
        {
			base.OnAppearing();
			// Not awaited, so the page shows at once while the master-data load, subscription and
			// binding run on a background thread.
			Task.Run(async () =>
			{
				await App.Database.CheckAndLoadArfMasterData();
				(BindingContext as CrashSecondaryViewModel).SubscribeEvents();
				(BindingContext as CrashSecondaryViewModel).BindCrashDetails();
			});
		}

		void OnMoreDetailsClicked(object sender, EventArgs e)
		{
			// Animated scroll, not awaited, that brings the more-details label to the top of the
			// scroll view.
			svMain.ScrollToAsync(lblMoreDetails, ScrollToPosition.Start, true);
		}

		protected override bool OnBackButtonPressed()
		{
			if ((BindingContext as CrashSecondaryViewModel).ShowAlertOnExit)
			{
				(BindingContext as CrashSecondaryViewModel).ShowWarningOnBackCommand.Execute(null);

				// Returning true cancels the default back navigation.
				return true;
			}
			else
				return base.OnBackButtonPressed();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(BindingContext as CrashSecondaryViewModel).UnsubscribeEvents();
		}
	}
}
