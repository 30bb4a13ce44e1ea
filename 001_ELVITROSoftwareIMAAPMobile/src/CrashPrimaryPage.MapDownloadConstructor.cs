/*
 * Builds the crash-location page. It sets the date and time picker formats, routes the map's
 * download start, progress, finish and failure events to the page's handler methods, and sets the
 * title and starting zoom. It also replaces the default back button with a toolbar item bound to
 * the view model's back-warning command. A static factory supplies a simple framed "Incident
 * Location" template.
 */
using System;
using Naxam.Controls.Forms;
using Naxam.Mapbox;
using Serilog;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashPrimaryPage : ContentPage
    {
        #region "Class Variables"
        const double MAX_ZOOM_PID_NHS_CRASH = 16;
        #endregion

        #region "Constructors"
        public CrashPrimaryPage()
        {
            try
            {
                Log.Debug("CrashPrimaryPage created.");
                
                // Must run before the lines below, because it creates crashDatePicker,
                // crashTimePicker and Map; using them earlier would throw a null reference.
                InitializeComponent();
                //DatePicker
                crashDatePicker.Format = ELVITRO.Software.IMAAPMobile.Utilities.LiteralConstant.DATE_FORMAT;
                //TimePicker
                crashTimePicker.Format = ELVITRO.Software.IMAAPMobile.Utilities.LiteralConstant.TIME_FORMAT_ON_UI_HH_MM_A;
;
                
                // Registers callbacks so the map reports each stage of a download to this page.
                Map.MapDownloadFinishedAction = OnMapDownloadFinished;
                Map.MapDownloadFailedAction = OnMapDownloadFailed;
                Map.MapDownloadStartedAction = OnMapDownloadStarted;
                Map.MapDownloadProgressAction = OnMapDownloadProgress;
                        
                this.Title = ELVITRO.Software.IMAAPMobile.Utilities.LiteralConstant.INCIDENT_LOCATION;
                // Starts the map at the zoom of 16 set above.
                Map.ZoomLevel = MAX_ZOOM_PID_NHS_CRASH;

                // Hides the platform back button so back navigation goes only through the toolbar
                // item below.
                NavigationPage.SetHasBackButton(this, false);
                var toolbarItem = new ToolbarItem
                {
                    Text = ELVITRO.Software.IMAAPMobile.Utilities.LiteralConstant.BACK,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    CommandParameter = true
                };
                // The command is looked up by name on the item's binding context and receives true
                // as its parameter.
                toolbarItem.SetBinding(ToolbarItem.CommandProperty, nameof(CrashPrimaryViewModel.ShowWarningOnBackCommand));
                // Binds the item's context to the page's BindingContext, so a context assigned to
                // the page later also reaches this item.
                toolbarItem.SetBinding(BindableObject.BindingContextProperty, new Binding(nameof(BindingContext), source: this));
                ToolbarItems.Add(toolbarItem);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the page still opens with only the
                // steps before the failure applied.
                Log.Error(@"CrashPrimaryPage: CrashPrimaryPage constructor catch clause: " + ex.Message + ", full details: " + ex.ToString());
            }
        }
        #endregion

        #region "Templates"
        /// <summary>
        /// Each time the template is used, its factory builds a new white, shadowed frame holding a
        /// black label.
        /// </summary>
        private static DataTemplate CreateIncidentLocationTemplate()
        {
            return new DataTemplate(() => new Frame
            {
                Padding = new Thickness(24),
                HasShadow = true,
                CornerRadius = 5,
                BorderColor = Color.Black,
                BackgroundColor = Color.White,
                Content = new Label
                {
                    Text = "Incident Location",
                    TextColor = Color.Black
                }
            });
        }
        #endregion
    }
}
