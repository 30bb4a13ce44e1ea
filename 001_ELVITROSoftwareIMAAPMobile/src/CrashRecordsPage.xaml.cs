/*
 * Displays crash records through a CrashRecordsViewModel that the constructor builds from App
 * services. The constructor also copies the view model's slide width and delete and edit
 * permissions into page resources. Each time the page appears, it subscribes to delete results and
 * search messages, asks for pending crashes to be synced, and reloads the records on a background
 * task. Disappearing removes both subscriptions, and the back button returns to a fresh dashboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashRecordsPage : ContentPage
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Keys for the resource entries the constructor adds from view model values.
        /// </summary>
        private const string contextMenuMarginStatic = "contextMenu";
        private const string contextMenuWidthStatic = "contextMenuWidth";
        private const string canDeleteStatic = "canDelete";
        private const string canEditStatic = "canEdit";
        /// <summary>
        /// Hex colour without a leading '#', passed to Color.FromHex for the navigation bar.
        /// </summary>
        private const string barBackgroundColor = "242538";
        private readonly double slideWidth;

        /// <summary>
        /// Defaults to the synced view with tab index 1 selected.
        /// </summary>
        public CrashRecordsPage() : this(false, 1)
        {
        }

        public CrashRecordsPage(bool isUnsynced = false, int selectedTabIndex = 1)
        {
            InitializeComponent();
            // Read when the binding context arrives, so it is set first.
            tabs.SelectedTabIndex = selectedTabIndex;
            if(isUnsynced)
            {
                // The unsynced view hides the search icon.
                SearchIcon.IsVisible = false;
            }
            BindingContext = new CrashRecordsViewModel(App.UIThreadService, App.GetConnectivity,
                Log.Logger,MessagingCenter.Instance,App.RemoteService, App.ImaapMobilePersistence, App.Database, isUnsynced);
            // The width is read only once here, so later changes on the view model do not reach
            // the resources below.
            slideWidth = (BindingContext as CrashRecordsViewModel).SlideWidth;


            Resources.Add(contextMenuWidthStatic, slideWidth);
            Resources.Add(canDeleteStatic, (BindingContext as CrashRecordsViewModel).CanDelete);
            Resources.Add(canEditStatic, (BindingContext as CrashRecordsViewModel).CanEdit);
            // The negative left margin equals the slide width, so a width of 120 gives
            // Thickness(-120, 0, 0, 0), which shifts the context menu left by its full width.
            Resources.Add(contextMenuMarginStatic,
                new Thickness(-slideWidth, 0, 0, 0));

            _logger = Log.Logger;

            SetBarBackgroundColour();

            Disappearing += Page_OnDisappearing;
        }

        /// <summary>
        /// The reload runs on the thread pool and is not awaited, so the caller carries on at once.
        /// </summary>
        private void OnInitPopulateCrashData()
        {
            Task.Run(async () =>
            {
                await (BindingContext as CrashRecordsViewModel).OnInitPopulateCrashData();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed while the page shows, as Page_OnDisappearing unsubscribes.
            // Only Success, Question and Error are handled; any other status shows nothing. A
            // Question reloads the list only when the user confirms.
            MessagingCenter.Subscribe<object, ResponseDto<List<long>>>(this, "EVENT_LAUNCH_CRASH_DELETE", async (sender, arg) =>
            {
                if (arg.Status == ResponseStatus.Success)
                {
                    await DisplayAlert(ImaapMobile.AlertTitle,
                    arg.ResponseMessages.FirstOrDefault().MessageText,
                    ImaapMobile.Ok);
                    OnInitPopulateCrashData();
                }
                else if (arg.Status == ResponseStatus.Question)
                {

                    // DisplayAlert returns true only for the ConfirmationText button.
                    if (await DisplayAlert(ImaapMobile.DeleteConfirmationTitle,
                    arg.ResponseMessages.FirstOrDefault().MessageText,
                    ImaapMobile.ConfirmationText, ImaapMobile.No))
                    {
                        OnInitPopulateCrashData();
                    }
                }
                else if (arg.Status == ResponseStatus.Error)
                {
                    await DisplayAlert(ImaapMobile.AlertTitle,
                    arg.ResponseMessages.FirstOrDefault().MessageText,
                    ImaapMobile.Ok);
                }
            });
            // A search message reloads the records.
            MessagingCenter.Subscribe<object>(this, App.EVENT_LAUNCH_SEARCH_PAGE, (sender) => OnInitPopulateCrashData());
            if (routeRisks.Show)
            {
                routeRisks.OnAppearning(this);
            }
            // The sync request is only sent here; the reload below does not wait for it to finish.
            MessagingCenter.Send<object>(this, "EVENT_SYNC_PENDING_CRASHES");
            Task.Run(async () =>
            {
                await (BindingContext as CrashRecordsViewModel).OnInitPopulateCrashData();
            });
        }

        protected void Page_OnDisappearing(object sender, EventArgs e)
        {
            // The message names and type arguments must match those used in OnAppearing, or these
            // subscriptions stay active.
            MessagingCenter.Unsubscribe<object, ResponseDto<List<long>>>(this, "EVENT_LAUNCH_CRASH_DELETE");
            MessagingCenter.Unsubscribe<object>(this, App.EVENT_LAUNCH_SEARCH_PAGE);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default pop does not also
            // run.
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard()); 
            return true;
        }

        private void SetBarBackgroundColour()
        {
            // The colour goes on the main NavigationPage, or else on the Detail of a
            // MasterDetailPage; any other layout is left unchanged.
            if (Application.Current.MainPage is NavigationPage mainPage)
            {
                mainPage.BarBackgroundColor = Color.FromHex(barBackgroundColor);
            }
            else if (((Application.Current.MainPage as MasterDetailPage)?.Detail)
                     is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = Color.FromHex(barBackgroundColor);
            }
        }
    }
}
