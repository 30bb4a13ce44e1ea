/*
 * Shows a list of incident records whose rows slide sideways to reveal a context menu sized from
 * the bound CrashRecordsViewModel. The open row is shared through App.SwipedLayout: swipe and pan
 * handlers close it before opening the touched row, and tapping or item visibility changes close
 * it too. Deleting asks for confirmation on OnPage, then passes one request to the view model's
 * DeleteCommand. OnPage must be set, and the binding context must be a CrashRecordsViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentTemplate : ContentView, IConditionalView
    {
        /// <summary>
        /// Keys into this view's Resources, refilled from the view model each time the binding
        /// context changes.
        /// </summary>
        private const string contextMenuMarginStatic = "contextMenu";
        private const string contextMenuWidthStatic = "contextMenuWidth";
        private const string canDeleteStatic = "canDelete";
        private const string canEditStatic = "canEdit";
        /// <summary>
        /// Slide distance for rows, copied from the view model's SlideWidth.
        /// </summary>
        double slideWidth;
        public ContentPage OnPage { get; set; }
        public IncidentTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Visible only when the stored component list holds the IncidentTemplate privilege name.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.IncidentTemplate.ToString());

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as-cast yields null for any other binding context type, and this line then
            // throws.
            slideWidth = (BindingContext as CrashRecordsViewModel).SlideWidth;

            Resources[contextMenuWidthStatic] = this.slideWidth;
            Resources[canDeleteStatic] = (BindingContext as CrashRecordsViewModel).CanDelete;
            Resources[canEditStatic] = (BindingContext as CrashRecordsViewModel).CanEdit;
            // A negative left margin of the menu's own width starts it off-screen, e.g. a width of
            // 120 gives Thickness(-120, 0, 0, 0).
            Resources[contextMenuMarginStatic] = new Thickness(-slideWidth, 0, 0, 0);
        }

        async void DisplayDeleteAlert (object sender, EventArgs e)
        {
            var incidentRecordViewType = (sender as View).BindingContext as IncidentRecordViewType;
            long id = incidentRecordViewType.Id;
            long rowversion = -111L;
            // Records with a positive Id are deleted by Id with their row version; otherwise
            // CrashRecordId is used and the row version stays -111.
            if (id > 0)
            {
                rowversion = incidentRecordViewType.RowVersion;
            }
            else
            {
                id = incidentRecordViewType.CrashRecordId;
            }
            string title = ELVITRO.Software.IMAAPMobile.Resources.ImaapMobile.DeleteConfirmationTitle;
            string message = ELVITRO.Software.IMAAPMobile.Resources.ImaapMobile.DeleteConfirmationMessage;

            // DisplayAlert returns true when "Yes" is chosen.
            if (await OnPage.DisplayAlert(title, message, "Yes", "No"))
            {
                // The command runs with a null parameter, so the request list is placed on the
                // view model first.
                var deleteRequestParams = new List<CrashDeleteRequest>() { new CrashDeleteRequest() { CrashId = id, RowVersion = rowversion } };
                (BindingContext as CrashRecordsViewModel).DeleteRequestParams = deleteRequestParams;
                (BindingContext as CrashRecordsViewModel).DeleteCommand.Execute(null);
            }
        }

        void SwipeGestureRecognizerSwiped(object sender, SwipedEventArgs args)
        {
            try
            {
                crashList.SelectedItem = null;
                var layout = (sender as View).Parent as Layout;
                if (layout == null) { return; }
                // A right swipe closes the open row, records this one as open and slides it out; a
                // left swipe only closes the open row.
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
            catch (Exception)
            {
            }
        }

        private void SlideRight(Layout layout)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    // Animates from the layout's X to 0 in 16 ms frames over 64 ms; the finished
                    // callback then sets TranslationX to slideWidth, and the false repeat callback
                    // runs it once.
                    Animation animation = new Animation(v => layout.TranslationX = v, layout.X, 0);
                    animation.Commit(this, "SwipRight", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = slideWidth, () => false);
                }
            }
        }

        private void SlideLeft(Layout layout, bool waitForAnim = false)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    // A row already left of 0 snaps back to 0 and returns early, skipping the
                    // waitForAnim step below.
                    if (layout.X < 0)
                    {
                        layout.TranslateTo(0, 0, 10);
                        return;
                    }
                    else
                    {
                        // Otherwise it slides to -slideWidth.
                        Animation animation = new Animation(v => layout.TranslationX = v, layout.X, -slideWidth);
                        animation.Commit(this, "SwipLeft", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = -slideWidth, () => false);
                    }
                }
                // Only ClearSwipe passes true, which also forgets the open row.
                if (waitForAnim)
                {
                    App.SwipedLayout = null;
                }
            }
        }

        void OnCrashRecordClick(object sender, EventArgs e)
        {
            var layout = (sender as View).Parent as StackLayout;
            // A tap plays the click effect, then closes and forgets the open row.
            App.ClickAnimationEffect(sender as View);
            SlideLeft(App.SwipedLayout);
            App.SwipedLayout = null;
        }

        void ClearSwipe(object sender, ItemVisibilityEventArgs e)
        {
            SlideLeft(App.SwipedLayout, true);
        }

        void PanGestureRecognizerSwiped(object sender, PanUpdatedEventArgs e)
        {
            crashList.SelectedItem = null;
            var layout = (sender as Grid).Parent as StackLayout;
            if (layout == null) { return; }

            // Acts only while the pan is running and mostly horizontal, e.g. TotalX 30 and TotalY
            // 10; positive TotalX opens this row.
            if (e.StatusType == GestureStatus.Running && Math.Abs(e.TotalX) > Math.Abs(e.TotalY))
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
}
