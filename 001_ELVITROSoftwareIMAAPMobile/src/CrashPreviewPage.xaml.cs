/*
 * Shows one crash record, with its vehicles, casualties and attachments, through a
 * CrashPreviewViewModel built in the constructor for the given record id. Swipe and pan gestures
 * on a list row slide it sideways to reveal its delete menu. The one open row is kept in
 * App.SwipedLayout, so opening another row first closes the previous one. Delete taps ask for
 * confirmation, place a request object on the view model and run its delete command. The outcome
 * returns as MessagingCenter messages that the page handles only while visible, and record loading
 * starts on a background task each time the page appears.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashPreviewPage : ContentPage
    {
        /// <summary>
        /// Keys under which the constructor stores the slide width and the matching negative left
        /// margin in the page Resources, for markup that looks them up.
        /// </summary>
        private const string contextMenuMarginStatic = "contextMenu";
        private const string contextMenuWidthStatic = "contextMenuWidth";

        private readonly ILogger _logger;
        /// <summary>
        /// Read once from the view model; both slide animations and the two resources use this same
        /// distance.
        /// </summary>
        private readonly double slideWidth;
        public CrashPreviewPage(long crashRecordId)
        {
            InitializeComponent();
            // The view model must exist before the next line, because SlideWidth is read from it.
            BindingContext = new CrashPreviewViewModel(App.UIThreadService
             , App.GetConnectivity
             , Log.Logger
           , MessagingCenter.Instance
           , App.RemoteService
           , App.Database
           , crashRecordId, App.ImaapMobilePersistence);
            slideWidth = (this.BindingContext as CrashPreviewViewModel).SlideWidth;
            Resources.Add(contextMenuWidthStatic, slideWidth);
            // The margin is the slide width negated; for a width of 80 it is Thickness(-80, 0, 0,
            // 0). That matches the TranslationX of 80 that SlideRight leaves on an opened row.
            Resources.Add(contextMenuMarginStatic, new Thickness(-1 * slideWidth, 0, 0, 0));
            // Each factory builds a new cell per row and hands it this page as root.
            vehicleList.ItemTemplate = new DataTemplate(() => new VehicleCellTemplate { root = this }.LoadDataTemplate());
            casualtyList.ItemTemplate = new DataTemplate(() => new ContextMenuCell { root = this }.LoadDataTemplate());
            attachmentList.ItemTemplate = new DataTemplate(() => new AttachmentCellTemplate { root = this }.LoadDataTemplate());

            _logger = Log.Logger;

            // Paired with the subscriptions made in OnAppearing.
            Disappearing += Page_OnDisappearing;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs before the subscriptions and the data load, so footer visibility is settled
            // first.
            RenderComponents();

            // Each delete command reports its outcome as a bool on these messages: true shows the
            // success text, false the failure text. The subscriptions are made on Appearing and
            // removed on Disappearing, so a page shown again after another page shows them again.
            MessagingCenter.Subscribe<object, bool>(this, "EVENT_LAUNCH_CASUALTY_DELETE", (sender, arg) =>
            {
                if (arg)
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.Message_CasualtyDeletedSuccessfully, ImaapMobile.Ok);
                }
                else
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.Message_CasualtyDeleteFailed, ImaapMobile.Ok);
                }
            });

            MessagingCenter.Subscribe<object, bool>(this, "EVENT_LAUNCH_VEHICLE_DELETE", (sender, arg) =>
            {
                if (arg)
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.Message_VehicleDeletedSuccessfully, ImaapMobile.Ok);
                }
                else
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.Message_VehicleDeleteFailed, ImaapMobile.Ok);
                }
            });

            MessagingCenter.Subscribe<object, bool>(this, "EVENT_LAUNCH_ATTACHMENT_DELETE", (sender, arg) =>
            {
                if (arg)
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.DeleteAttachmentMessage, ImaapMobile.Ok);
                }
                else
                {
                    DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.Message_AttachmentDeleteFailed, ImaapMobile.Ok);
                }
            });

            // EXCEPTION
            MessagingCenter.Subscribe<object, string>(this, "EVENT_UNHANDLED_EXCEPTION", (sender, arg) =>
            {
                // The message body is the string sent with the event, shown as is.
                DisplayAlert(ImaapMobile.AlertTitle, arg, ImaapMobile.Ok);
            });

            // The task is discarded, so OnAppearing returns at once. Master data is checked and
            // loaded first, so BindCrashDetails runs only after that await completes.
            _ = Task.Run(async () =>
            {
                await App.Database.CheckAndLoadArfMasterData();

                //Start asynchronously loading the records
                await (BindingContext as CrashPreviewViewModel).BindCrashDetails();
            });
        }

        private void RenderComponents()
        {
            // The footer is only ever made visible here, when Store.Components contains the
            // FooterTab name. The change is sent through the UI thread service.
            if (Store.Components.Contains(ComponentPrivilege.FooterTab.ToString()))
            {
                App.UIThreadService.RunAnonymousMethod(() => { footerTab.IsVisible = true; });
            }
        }
        protected void Page_OnDisappearing(object sender, EventArgs e)
        {
            // Names and argument types must match those in OnAppearing, or the handler stays
            // registered.
            MessagingCenter.Unsubscribe<object, bool>(this, "EVENT_LAUNCH_VEHICLE_DELETE");
            MessagingCenter.Unsubscribe<object, bool>(this, "EVENT_LAUNCH_CASUALTY_DELETE");
            MessagingCenter.Unsubscribe<object, bool>(this, "EVENT_LAUNCH_ATTACHMENT_DELETE");
            MessagingCenter.Unsubscribe<object, string>(this, "EVENT_UNHANDLED_EXCEPTION");
        }

        /// <summary>
        /// Only vehicle rows check CanDeleteVehicleRecord. Casualty and attachment rows have no
        /// such gate, and the pan handler below repeats the same check for vehicles.
        /// </summary>
        void SwipeGestureRecognizerSwipedFromVehicleList(Object sender, SwipedEventArgs args)
        {
            try
            {
                if (!(this.BindingContext as CrashPreviewViewModel).CanDeleteVehicleRecord)
                {
                    return;
                }

                // The gesture's view is inside the row, so the row that slides is its parent
                // StackLayout. If the sender is not a StackLayout, the null dereference throws and
                // the catch below logs it.
                StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

                if (layout == null)
                {
                    return;
                }

                SwipeGestureRecognizerSwiped(args, layout);
            }
            catch (Exception ex)
            {
                _logger.Error("Error at SwipeGestureRecognizerSwipedFromVehicleList \nStackTrace: " + ex.StackTrace + " \nMessage: " + ex.Message);
            }

        }

        void SwipeGestureRecognizerSwipedFromCasualtyList(Object sender, SwipedEventArgs args)
        {
            try
            {
                StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

                if (layout == null)
                {
                    return;
                }

                SwipeGestureRecognizerSwiped(args, layout);
            }
            catch (Exception ex)
            {
                _logger.Error("Error at SwipeGestureRecognizerSwipedFromCasualtyList \nStackTrace: " + ex.StackTrace + " \nMessage: " + ex.Message);
            }

        }

        void SwipeGestureRecognizerSwipedFromAttachmentList(Object sender, SwipedEventArgs args)
        {
            try
            {
                StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

                if (layout == null)
                {
                    return;
                }

                SwipeGestureRecognizerSwiped(args, layout);
            }
            catch (Exception ex)
            {
                _logger.Error("Error at SwipeGestureRecognizerSwipedFromAttachmentList \nStackTrace: " + ex.StackTrace + " \nMessage: " + ex.Message);
            }

        }
        /// <summary>
        /// A right swipe closes the row recorded as open, records this row and opens it. Any other
        /// direction only slides the recorded row closed and leaves App.SwipedLayout set.
        /// </summary>
        void SwipeGestureRecognizerSwiped(SwipedEventArgs args, StackLayout layout)
        {
            if (args.Direction == SwipeDirection.Right)
            {
                SlideLeft(App.SwipedLayout);
                App.SwipedLayout = layout;
                SlideRight(layout);
            }
            else
            {
                SlideLeft(App.SwipedLayout);
            }
        }
        private void SlideRight(Layout layout)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    // Animates TranslationX from the row's X to 0 at a 16 ms rate over 64 ms. The
                    // finished callback then sets it to slideWidth, and the repeat callback
                    // returns false, so it runs once.
                    new Animation(v => layout.TranslationX = v, layout.X, 0).Commit(this, "SwipRight", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = slideWidth, () => false);
                }
            }
        }

        private void SlideLeft(Layout layout, bool waitForAnim = false)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    // A row already at negative X is eased back to 0 in 10 ms. The early return
                    // skips the clearing of App.SwipedLayout below, even when waitForAnim is true.
                    if (layout.X < 0)
                    {
                        layout.TranslateTo(0, 0, 10);
                        return;
                    }
                    else
                    {
                        // Slides the row to minus the slide width; with a width of 80 the finished
                        // callback leaves TranslationX at -80.
                        new Animation(v => layout.TranslationX = v, layout.X, -1 * slideWidth).Commit(this, "SwipLeft", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = -1 * slideWidth, () => false);
                    }
                }

                // Only callers that pass true, such as ClearSwipe, clear the record of the open
                // row here.
                if (waitForAnim)
                {
                    App.SwipedLayout = null;
                }
            }
        }

        async void DisplayVehicleDeleteAlert(object sender, EventArgs e)
        {
            try
            {
                // The tapped menu item's binding context is the vehicle row it belongs to.
                var ctrlBindingData = ((sender as StackLayout)).BindingContext as VehiclesViewType;

                string message = ImaapMobile.DeleteConfirmationTitle;
                string prompt = string.Empty;

                // Casualties linked to the vehicle are counted by its reference number, so the
                // prompt can say how many will go with it.
                int casultyCount = (this.BindingContext as CrashPreviewViewModel).GetAssociatedCasualtyCount(ctrlBindingData.VehicleReferenceNumber);

                if (casultyCount > 0)
                {
                    prompt = ImaapMobile.Message_ConfirmVehicleAndAssociatedCasualtyDelete;

                    string displayCasualtySuffix = casultyCount.ToString();

                    if (casultyCount == 1)
                    {
                        // With 2 casualties the suffix is "2 " plus Label_Casualties; with 1 it is
                        // "1 " plus Label_Casualty. The suffix fills the placeholder of the
                        // confirmation message, and a count of 0 uses the plain vehicle prompt
                        // instead.
                        displayCasualtySuffix += " " + ImaapMobile.Label_Casualty;
                    }
                    else
                    {
                        displayCasualtySuffix += " " + ImaapMobile.Label_Casualties;
                    }

                    prompt = string.Format(prompt, displayCasualtySuffix);
                }
                else
                {
                    prompt = ImaapMobile.Message_ConfirmVehicleDelete;
                }

                // The true result belongs to the "Yes" button.
                var result = await this.DisplayAlert(message, prompt, "Yes", "No");

                if (result == true)
                {

                    // The command runs with a null parameter, so the request reaches the view
                    // model through VehicleDeleteRequestParams. That property must be set before
                    // Execute.
                    var data = new VehicleDeleteRequest()
                    {
                        ChildIndex = ctrlBindingData.VehicleIndex,
                        ParentRecordId = ctrlBindingData.RecordId,
                        VehicleReferenceNumber = ctrlBindingData.VehicleReferenceNumber
                    };

                    (this.BindingContext as CrashPreviewViewModel).VehicleDeleteRequestParams = data;
                    (this.BindingContext as CrashPreviewViewModel).VehicleDeleteCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }
        }

        async void DisplayCasualtyDeleteAlert(object sender, EventArgs e)
        {
            try
            {
                // Same flow as the vehicle delete, without the linked casualty count.
                var ctrlBindingData = ((sender as StackLayout)).BindingContext as CasualtiesViewType;

                string message = ImaapMobile.DeleteConfirmationTitle;
                string prompt = ImaapMobile.Message_ConfirmCasualtyDelete;

                var result = await this.DisplayAlert(message, prompt, "Yes", "No");

                if (result == true)
                {
                    // Set before the command runs, since the command gets no parameter and reads
                    // this property.
                    var data = new CasualtyDeleteRequest()
                    {
                        ChildIndex = ctrlBindingData.Index,
                        ParentRecordId = ctrlBindingData.RecordId,
                        CasualtyReferenceNumber = ctrlBindingData.CasualtyReferenceNumber
                    };

                    (this.BindingContext as CrashPreviewViewModel).CasualtyDeleteRequestParams = data;
                    (this.BindingContext as CrashPreviewViewModel).CasualtyDeleteCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }
        }

        async void DisplayAttachmentDeleteAlert(object sender, EventArgs e)
        {
            try
            {
                var ctrlBindingData = ((sender as StackLayout)).BindingContext as Models.Attachment;

                string message = ImaapMobile.DeleteConfirmationTitle;
                string prompt = ImaapMobile.DeleteConfirmationMessage;

                var result = await this.DisplayAlert(message, prompt, "Yes", "No");

                if (result)
                {
                    // Attachments are identified by their crash record id, reference URL and id,
                    // not by a list index.
                    var data = new AttachmentDeleteRequest()
                    {
                        ParentRecordId = ctrlBindingData.CrashRecordId,
                        AttachmentReferenceUrl = ctrlBindingData.AttachmentReferenceURL,
                        AttachmentId = ctrlBindingData.Id
                    };

                    (this.BindingContext as CrashPreviewViewModel).AttachmentDeleteRequestParams = data;
                    (this.BindingContext as CrashPreviewViewModel).AttachmentDeleteCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }
        }

        void ClearSwipe(object sender, ItemVisibilityEventArgs e)
        {
            // Called as list items change visibility; passing true also clears App.SwipedLayout
            // once the row slides closed.
            SlideLeft(App.SwipedLayout, true);
        }

        void ClearSwipeEvent(object sender, EventArgs e)
        {
            // Plays the click effect, then closes and forgets the open row whatever its position.
            App.ClickAnimationEffect(sender as StackLayout);

            SlideLeft(App.SwipedLayout);
            App.SwipedLayout = null;
        }

        void PanGestureRecognizerSwipedFromVehicleList(System.Object sender, PanUpdatedEventArgs e)
        {
            // Same vehicle delete gate as the swipe handler, so pans on vehicle rows do nothing
            // when deletion is not allowed.
            if (!(this.BindingContext as CrashPreviewViewModel).CanDeleteVehicleRecord)
            {
                return;
            }

            // Unlike the swipe handlers, the pan handlers have no try/catch around this lookup.
            StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

            if (layout == null)
            {
                return;
            }

            PanGestureRecognizerSwiped(e, layout);
        }

        void PanGestureRecognizerSwipedFromCasualtyList(System.Object sender, PanUpdatedEventArgs e)
        {
            StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

            if (layout == null)
            {
                return;
            }

            PanGestureRecognizerSwiped(e, layout);
        }
        void PanGestureRecognizerSwipedFromAttachmentList(System.Object sender, PanUpdatedEventArgs e)
        {
            StackLayout layout = (((sender as StackLayout)).Parent as StackLayout);

            if (layout == null)
            {
                return;
            }

            PanGestureRecognizerSwiped(e, layout);
        }

        void PanGestureRecognizerSwiped(PanUpdatedEventArgs e, StackLayout layout)
        {
            // Only updates while the pan is running act; start, completed and canceled events are
            // ignored.
            if (e.StatusType == GestureStatus.Running)
            {
                // Motion must be mostly horizontal. A TotalX of 30 with TotalY of -10 counts as a
                // rightward pan and opens the row, while a TotalX of 5 with TotalY of 20 is
                // ignored.
                if (Math.Abs(e.TotalX) > Math.Abs(e.TotalY))
                {
                    if (e.TotalX > 0)
                    {
                        SlideLeft(App.SwipedLayout);
                        App.SwipedLayout = layout;
                        SlideRight(layout);
                    }
                    else
                    {
                        SlideLeft(App.SwipedLayout);
                    }
                }
            }


        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as CrashPreviewViewModel).GotoCrashListingCommand.Execute(null);
            // Returning true stops the default back navigation; the view model's command moves to
            // the crash listing instead.
            return true;
        }

        void CardTapped(System.Object sender, System.EventArgs e)
        {
            // The scroll is animated and not awaited, so the handler returns before it ends,
            // leaving endPanel centred in pageScroll.
            pageScroll.ScrollToAsync(endPanel, ScrollToPosition.Center, true);
        }
    }


}
