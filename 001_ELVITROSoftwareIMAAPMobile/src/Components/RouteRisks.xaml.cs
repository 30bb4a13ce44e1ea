/*
 * Shows a list of route risks whose rows slide sideways to reveal a context menu. When the binding
 * context, a CrashRecordsViewModel, is set, its slide width and delete and edit permissions are
 * copied into resources that the row template reads. Appearing loads the risks on a background
 * task. Swipe, pan, tap and item-visibility handlers open or close rows, and the static
 * App.SwipedLayout holds the one open row, so any earlier row is closed before a new one opens.
 */
using System;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RouteRisks :  ContentView, Interfaces.IConditionalView
    {
        const string contextMenuMarginStatic = "contextMenu";
        const string contextMenuWidthStatic = "contextMenuWidth";
        const string canDeleteStatic = "canDelete";
        const string canEditStatic = "canEdit";
        /// <summary>
        /// Distance in device units a row moves to show its menu, copied from the view model when
        /// the binding context is set.
        /// </summary>
        private double slideWidth;
        public ContentPage OnPage { get; set; }
        /// <summary>
        /// The view is shown only when Store.Components holds the name of the ListRouteRiskData
        /// privilege.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.ListRouteRiskData.ToString());

        public RouteRisks()
        {
            InitializeComponent();          

        }

        #region Overridden Methods
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // If the binding context is not a CrashRecordsViewModel, the cast gives null and this
            // line throws.
            slideWidth = (BindingContext as CrashRecordsViewModel).SlideWidth;
            // The item template reads these four keys through StaticResource, so they must be
            // added before the list builds its cells.
            Resources[contextMenuWidthStatic] = slideWidth;
            Resources[canDeleteStatic] = (BindingContext as CrashRecordsViewModel).CanDelete;
            Resources[canEditStatic] = (BindingContext as CrashRecordsViewModel).CanEdit;
            // A negative left margin equal to the slide width; with a width of 80 this gives
            // Thickness(-80,0,0,0).
            Resources[contextMenuMarginStatic] = new Thickness(-slideWidth, 0, 0, 0);
        }
        #endregion Overridden Methods

        #region Interfaces Implementations

        public void OnAppearning(Page page)
        {
            // Loading runs off the UI thread, and the conditional call does nothing when the
            // context is another type.
            System.Threading.Tasks.Task.Run(() =>
            {
                (this.BindingContext as CrashRecordsViewModel)?.PopulateRouteRisks();
            });

        }
        #endregion

        #region Private Methods

        private async void DisplayDeleteAlert(object sender, EventArgs e)
        {
            var routeRisk = ((sender as View).BindingContext as RouteRiskViewType);
            string referenceNumber = routeRisk.ReferenceNumber;
        }

        /// <summary>
        /// Occurs when user perform right swipe gesture on route riksk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void SwipeGestureRecognizerSwiped(object sender, SwipedEventArgs args)
        {

            try
            {
                crashList.SelectedItem = null;//deselect on swipe
                var layout = (sender as View).Parent as Layout;
                if (layout == null) return;
                if (args.Direction == SwipeDirection.Right)
                {
                    // Closes the previously open row first, so at most one row is tracked as open.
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
                lock (layout)
                {

                    // Animates TranslationX from the row's X to 0 over 64 ms in 16 ms steps, and
                    // the finish callback then sets TranslationX to slideWidth, e.g. 80.
                    new Animation(v => layout.TranslationX = v, layout.X, 0).Commit(this, "SwipRight", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = slideWidth);

                }
        }

        private void SlideLeft(Layout layout, bool waitForAnim = false)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    // A row with a negative X is brought back to 0 over 10 ms, and the method
                    // returns at once, before the waitForAnim check.
                    if (layout.X < 0)
                    {
                        layout.TranslateTo(0, 0, 10);
                        return;
                    }
                    else
                    {
                        // Otherwise TranslationX is animated from X to -slideWidth, and the finish
                        // callback sets it to exactly -slideWidth.
                        new Animation(v => layout.TranslationX = v, layout.X, -slideWidth).Commit(this, "SwipLeft", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = -slideWidth);
                    }
                }
                // Only with waitForAnim, as from ClearSwipe, is the shared open row cleared here,
                // and only when the early return above was not taken.
                if (waitForAnim)
                {
                    App.SwipedLayout = null;
                }
            }
        }

        void OnCrashRecordClick(object sender, EventArgs e)
        {
            var layout = (sender as View).Parent as StackLayout;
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
            crashList.SelectedItem = null;//deselect on swipe
            var layout = (sender as Layout).Parent as StackLayout;
            if (layout == null) return;
            // Acts only while the pan runs and moves more sideways than up or down; TotalX 30 with
            // TotalY 10 opens the row, and TotalX -30 only closes the open one.
            if (e.StatusType == GestureStatus.Running && Math.Abs(e.TotalX) > Math.Abs(e.TotalY))
            {
                if (e.TotalX > 0)
                {
                    SlideLeft(App.SwipedLayout);
                    App.SwipedLayout = layout;
                    SlideRight(layout);
                }
                else
                { SlideLeft(App.SwipedLayout); }
            }
        }
        #endregion
    }
}
