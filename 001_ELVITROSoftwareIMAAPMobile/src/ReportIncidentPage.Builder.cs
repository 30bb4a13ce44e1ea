/*
 * Connects the incident-report page's controls to view-model properties and commands by name,
 * after the XAML builds them. Each path is a string, so it resolves against whatever
 * BindingContext the page gets later, and a misspelled name fails silently.
 */
using Naxam.Controls.Forms;

using Serilog;

using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using XF.Material.Forms.UI.Dialogs;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\ReportIncidentPage.xaml")]
    public partial class ReportIncidentPage : ContentPage
    {
        public ReportIncidentPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named controls it binds are created
            // there and would still be null before it.
            SetBindings();
        }

        private void SetBindings()
        {
            customBackBtn.SetBinding(ImageButton.CommandProperty, "ShowWarningOnBackCommand");

            Map.SetBinding(MapView.CenterProperty, "CenterLocation");
            Map.SetBinding(MapView.AnnotationsProperty, "Annotations");
            Map.SetBinding(MapView.ZoomLevelProperty, "ZoomLevel");
            // One-way because the page only reads the tap command from the view model and never
            // writes one back.
            Map.SetBinding(MapView.DidTapOnMapCommandProperty, "DidTapOnMapCommand", BindingMode.OneWay);

            crashDatePicker.SetBinding(DatePicker.DateProperty, "CrashDate");
            crashTimePicker.SetBinding(TimePicker.FormatProperty, "TimeFormat");
            crashTimePicker.SetBinding(TimePicker.TimeProperty, "CrashTime");

            var descriptionTap = new TapGestureRecognizer();
            // The recognizer takes its binding context from description once it is added, so this
            // path resolves against the same view model.
            descriptionTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowDescriptionCommand");
            description.GestureRecognizers.Add(descriptionTap);

            severityLevel.SetBinding(Picker.ItemsSourceProperty, "SeverityLevelItems");
            severityLevel.SetBinding(Picker.SelectedItemProperty, "SelectedSeverityLevel");
            // Each lookup item shows the LookupValue of the first entry in its LookupDetailValues.
            severityLevel.ItemDisplayBinding = new Binding("LookupDetailValues[0].LookupValue");

            input.SetBinding(Editor.TextProperty, "SeverityRationale");

            testBedAreaPicker.SetBinding(Picker.ItemsSourceProperty, "TestBedAreas");
            testBedAreaPicker.SetBinding(Picker.SelectedItemProperty, "SelectedTestBedArea");
            // Test-bed areas use the same first-entry display path as severity levels.
            testBedAreaPicker.ItemDisplayBinding = new Binding("LookupDetailValues[0].LookupValue");
        }
    }
}
