using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    //Purpose: CrashTemplate component of CrashRecords
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashTemplate : ContentView, IConditionalView
    {
        double slideWidth;
        const string contextMenuMarginStatic = "contextMenu";
        const string contextMenuWidthStatic = "contextMenuWidth";
        const string canDeleteStatic = "canDelete";
        const string canEditStatic = "canEdit";

        public ContentPage OnPage { get; set; }

        public CrashTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            //Resource Initialization
            slideWidth = (BindingContext as CrashRecordsViewModel).SlideWidth;
            // BindingContext must be a CrashRecordsViewModel here, since each cast result is
            // dereferenced without a check.
            this.Resources[contextMenuWidthStatic] = slideWidth;
            this.Resources[canDeleteStatic] = (BindingContext as CrashRecordsViewModel).CanDelete;
            this.Resources[canEditStatic] = (BindingContext as CrashRecordsViewModel).CanEdit;
            // The negative left margin hides the option buttons off screen; with slideWidth 120
            // the margin is (-120, 0, 0, 0).
            this.Resources[contextMenuMarginStatic] = new Thickness(-slideWidth, 0, 0, 0);
        }
        public bool Show
        {
            get
            {
                // The component shows only when the stored component list holds the CrashTemplate
                // privilege name.
                return Store.Components.Contains(ComponentPrivilege.CrashTemplate.ToString());
            }
        }

        /// <summary>
        /// Displays the dialog prompt for confirming delete
        /// </summary>
        /// <param name="sender">object binding the event</param>
        /// <param name="e">arguments for the event</param>
        async void DisplayDeleteAlert(System.Object sender, System.EventArgs e)
        {
            Crash crash = (sender as View).BindingContext as Crash;
            long crashId = crash.Id;
            // -111 is sent as the row version only when Id is not positive, and then CrashRecordId
            // is sent as the id.
            long rowVersion = -111;
            if (crashId > 0)
            {
                rowVersion = crash.RowVersion;
            }
            else
            {
                crashId = crash.CrashRecordId;
            }
            string title = ImaapMobile.DeleteConfirmationTitle;
            string message = ImaapMobile.DeleteConfirmationMessage;
            // Delete is requested only when the user answers "Yes".
            if (await OnPage.DisplayAlert(title, message, "Yes", "No"))
            {
                List<CrashDeleteRequest> parameters = new List<CrashDeleteRequest>() {new CrashDeleteRequest(){CrashId= crashId, RowVersion = rowVersion } };
                (BindingContext as CrashRecordsViewModel).DeleteRequestParams = parameters;
                (BindingContext as CrashRecordsViewModel).DeleteCommand.Execute(null);
            }
        }

        /// <summary>
        /// Swipe on right side to appear option buttons for record
        /// Swipe on left to slide into original state
        /// </summary>
        /// <param name="sender">object binding the event</param>
        /// <param name="args">arguments for the event</param>
        void SwipeGestureRecognizerSwiped(System.Object sender, Xamarin.Forms.SwipedEventArgs args)
        {
            try
            {
                // Selection is cleared so that a swipe does not leave the row selected.
                crashList.SelectedItem = null;
                Layout layout = (sender as View).Parent as Layout;
                if (layout == null)
                {
                    return;
                }
                if (args.Direction == SwipeDirection.Right)//slide right revealing option buttons
                {
                    // The row that is already open is closed first, so App.SwipedLayout points at
                    // no more than one open row.
                    SlideLeft(App.SwipedLayout);

                    App.SwipedLayout = layout;
                    SlideRight(layout);
                }

                else//slides to original position
                {
                    SlideLeft(App.SwipedLayout);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Slides a record to left and reveals option buttons
        /// </summary>
        /// <param name="layout">layout being slided</param>
        void SlideRight(Layout layout)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    Animation animation = new Animation(v => layout.TranslationX = v, layout.X, 0);
                    // Whatever the interpolated values, the finished callback leaves the row at
                    // TranslationX equal to slideWidth.
                    animation.Commit(this, "SwipRight", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = slideWidth, () => false);
                }
            }
        }

        /// <summary>
        /// Slides a record to initial position
        /// </summary>
        /// <param name="layout">layout being slided</param>
        /// <param name="waitForAnim">true to wait for slide animation to complete</param>
        void SlideLeft(Layout layout, bool waitForAnim = false)
        {
            if (layout != null)
            {
                lock (layout)
                {
                    if (layout.X < 0)
                    {
                        layout.TranslateTo(0, 0, 10);
                        return;
                    }
                    else
                    {
                        Animation animation = new Animation(v => layout.TranslationX = v, layout.X, -slideWidth);
                        // The finished callback leaves the row at TranslationX equal to
                        // -slideWidth.
                        animation.Commit(this, "SwipLeft", 16, 64, Easing.Linear, (v, c) => layout.TranslationX = -slideWidth, () => false);
                    }
                    // Only callers that ask to wait forget the open row, and only on this branch,
                    // after the animation is committed.
                    if (waitForAnim)
                    {
                        App.SwipedLayout = null;
                    }
                }
            }
        }

        void OnCrashRecordClick(System.Object sender, System.EventArgs e)
        {
            SlideLeft(App.SwipedLayout);
            // A tap closes the open row and forgets it, so the next swipe has nothing to close.
            App.SwipedLayout = null;
        }

        void ClearSwipe(System.Object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // When list items appear, any open row is closed and forgotten.
            SlideLeft(App.SwipedLayout,true);
        }

        /// <summary>
        /// Swipe on right side to appear option buttons for CrashRecord
        /// Swipe on left to slide into original state
        /// </summary>
        /// <param name="sender">object binding the event</param>
        /// <param name="e">arguments for the event</param>
        void PanGestureRecognizerSwiped(System.Object sender, Xamarin.Forms.PanUpdatedEventArgs e)
        {
            crashList.SelectedItem = null;
            StackLayout layout = (sender as StackLayout).Parent as StackLayout;
            if (layout == null)
            {
                return;
            }
            // Only running pans that move more sideways than vertically act, so TotalX 30 with
            // TotalY 10 slides the row, while TotalX 10 with TotalY 30 is left to list scrolling.
            if (e.StatusType == GestureStatus.Running && Math.Abs(e.TotalX) > Math.Abs(e.TotalY))
            {
                if (e.TotalX > 0)//slide right revealing option buttons
                {
                    SlideLeft(App.SwipedLayout );

                    App.SwipedLayout = layout;
                    SlideRight(layout);
                }
                else//slides to original position
                {
                    SlideLeft(App.SwipedLayout);
                }
            }
        }
    }
}
