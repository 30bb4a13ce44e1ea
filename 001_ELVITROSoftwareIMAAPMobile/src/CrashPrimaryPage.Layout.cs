/*
 * Builds the crash-location page in code. A map and coordinate labels are bound to the view model,
 * with date and time fields, mode-dependent buttons and a busy overlay on top. InitializeComponent
 * must run before the named fields are used.
 */
using Naxam.Controls.Forms;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile;

public partial class CrashPrimaryPage : ContentPage
{
    private CrashPrimaryPage page;
    private MapView Map;
    /// <summary>
    /// The pickers are tiny and transparent, centred under labels that show the chosen values; taps
    /// on the surrounding layouts call the open handlers.
    /// </summary>
    private DatePicker crashDatePicker;
    private TimePicker crashTimePicker;

    /// <summary>
    /// Throws if the key is absent from application resources or holds another type; an
    /// OnPlatform font gives its value for this platform.
    /// </summary>
    private static T AppResource<T>(string key)
    {
        var value = Application.Current.Resources[key];
        // OnPlatform<string> converts to this platform's string, and the cast through object lets
        // generic T return it.
        return value is OnPlatform<string> onPlatform ? (T)(object)(string)onPlatform : (T)value;
    }

    private void InitializeComponent()
    {
        Map = new MapView();
        crashDatePicker = new DatePicker();
        crashTimePicker = new TimePicker();
        page = this;

        Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
        Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("page", this);
        nameScope.RegisterName("Map", Map);
        nameScope.RegisterName("crashDatePicker", crashDatePicker);
        nameScope.RegisterName("crashTimePicker", crashTimePicker);

        Resources = new ResourceDictionary
        {
            { "TimeFormatConverter", new TimeFormatConverter() },
            { "fieldColor", Color.FromHex("#181A2B") }
        };

        SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
        NavigationPage.SetHasBackButton(this, false);
        StyleClass = new List<string> { "app-safearea-bg" };
        Visual = VisualMarker.Material;

        // Title bar
        var titleGrid = new Grid();
        titleGrid.RowDefinitions.Add(new RowDefinition { Height = 24 });
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
        titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var backButton = new ImageButton { Source = "back_arrow.png", HeightRequest = 24 };
        backButton.SetBinding(ImageButton.CommandProperty, "ShowWarningOnBackCommand");
        titleGrid.Children.Add(backButton);

        var titleLabel = new Label
        {
            FontSize = 18,
            Margin = new Thickness(9, 0, 0, 0),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            FontFamily = AppResource<string>("SF_MediumFont")
        };
        Grid.SetColumn(titleLabel, 1);
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title", converter: AppResource<IValueConverter>("InstanceSpecificLabelConverter")));
        titleGrid.Children.Add(titleLabel);

        NavigationPage.SetTitleView(this, titleGrid);

        // Page body
        var rootLayout = new AbsoluteLayout { StyleClass = new List<string> { "app-safearea-bg" } };

        var mainGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
        AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var mapGrid = new Grid { BackgroundColor = Color.Transparent };
        Grid.SetRow(mapGrid, 0);

        Map.ShowUserLocation = false;
        AbsoluteLayout.SetLayoutFlags(Map, AbsoluteLayoutFlags.All);
        AbsoluteLayout.SetLayoutBounds(Map, new Rectangle(0, 0, 1, 1));
        Map.SetBinding(MapView.CenterProperty, "CenterLocation");
        Map.SetBinding(MapView.AnnotationsProperty, "Annotations");
        Map.SetBinding(MapView.ZoomLevelProperty, "ZoomLevel");
        Map.SetBinding(MapView.DidTapOnMapCommandProperty, "DidTapOnMapCommand");
        Map.SetValue(MapView.InfoWindowTemplateProperty, CreateIncidentLocationTemplate());
        mapGrid.Children.Add(Map);

        var currentLocationButton = new ImageButton
        {
            Margin = new Thickness(0, 0, 16, 14),
            VerticalOptions = LayoutOptions.End,
            CornerRadius = 20,
            Source = "current_location.png",
            WidthRequest = 40,
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Color.FromHex("#242538"),
            Padding = new Thickness(9)
        };
        currentLocationButton.SetBinding(ImageButton.CommandProperty, "CurrentLocationCommand");
        mapGrid.Children.Add(currentLocationButton);

        mainGrid.Children.Add(mapGrid);

        var detailsLayout = new StackLayout
        {
            Padding = new Thickness(16),
            BackgroundColor = Color.FromHex("#131420")
        };
        Grid.SetRow(detailsLayout, 1);

        // Location
        var locationLayout = new StackLayout();
        locationLayout.Children.Add(new Label
        {
            Text = "Move the map to set the location",
            FontFamily = AppResource<string>("SF_NormalFont"),
            TextColor = Color.FromHex("#CCCCCC"),
            FontSize = 12
        });

        var coordinatesLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(0, 7, 0, 0)
        };
        coordinatesLayout.Children.Add(new Image
        {
            HeightRequest = 12,
            WidthRequest = 16,
            Source = "location.png",
            Margin = new Thickness(0, 0, 9, 0)
        });

        var latitudeSpan = new Span();
        latitudeSpan.SetBinding(Span.TextProperty, new Binding("Latitude", stringFormat: "{0}"));
        var longitudeSpan = new Span();
        longitudeSpan.SetBinding(Span.TextProperty, new Binding("Longitude", stringFormat: "{0}"));
        var coordinatesText = new FormattedString();
        coordinatesText.Spans.Add(latitudeSpan);
        coordinatesText.Spans.Add(new Span { Text = " , " });
        coordinatesText.Spans.Add(longitudeSpan);

        coordinatesLayout.Children.Add(new Label
        {
            TextColor = Color.FromHex("#E2E1E4"),
            FontSize = 16,
            FontFamily = AppResource<string>("SF_SemiboldFont"),
            FormattedText = coordinatesText
        });
        locationLayout.Children.Add(coordinatesLayout);
        detailsLayout.Children.Add(locationLayout);

        // Date and time
        var dateTimeHeader = new StackLayout { Padding = new Thickness(0, 22, 0, 0) };
        dateTimeHeader.Children.Add(new Label
        {
            Text = "Date & Time of Crash",
            FontFamily = AppResource<string>("SF_NormalFont"),
            TextColor = Color.FromHex("#CCCCCC"),
            FontSize = 12
        });
        detailsLayout.Children.Add(dateTimeHeader);

        var dateTimeGrid = new Grid { Margin = new Thickness(0, 7, 0, 0) };
        dateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        dateTimeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var dateLayout = new StackLayout();
        var dateTap = new TapGestureRecognizer();
        dateTap.Tapped += OpenDatePicker;
        dateLayout.GestureRecognizers.Add(dateTap);

        var dateField = new Grid
        {
            BackgroundColor = Color.FromHex("#181A2B"),
            HeightRequest = 44,
            Margin = new Thickness(0, 0, 10, 0),
            RowSpacing = 0,
            ColumnSpacing = 0
        };
        dateField.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        dateField.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        dateField.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        dateField.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var calendarIcon = new Image
        {
            HeightRequest = 15,
            WidthRequest = 16,
            Source = "calendar_icon.png",
            Margin = new Thickness(0, 0, 12, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(calendarIcon, 1);
        dateField.Children.Add(calendarIcon);

        var dateLayer = new AbsoluteLayout { Margin = new Thickness(8, 0, 0, 0) };
        crashDatePicker.SetBinding(DatePicker.DateProperty, new Binding("CrashDate", BindingMode.TwoWay));
        crashDatePicker.MaximumDate = DateTime.Now;
        crashDatePicker.TextColor = Color.Transparent;
        crashDatePicker.BackgroundColor = Color.Transparent;
        AbsoluteLayout.SetLayoutBounds(crashDatePicker, new Rectangle(0.5, 0.5, 0.1, 0.1));
        AbsoluteLayout.SetLayoutFlags(crashDatePicker, AbsoluteLayoutFlags.All);
        dateLayer.Children.Add(crashDatePicker);

        var selectedDateLabel = new Label
        {
            FontFamily = AppResource<string>("SF_SemiboldFont"),
            FontSize = 16,
            TextColor = Color.FromHex("#E2E1E4"),
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = (Color)Resources["fieldColor"],
            AutomationId = "1"
        };
        selectedDateLabel.SetBinding(Label.TextProperty, "SelectedCrashDate");
        AbsoluteLayout.SetLayoutBounds(selectedDateLabel, new Rectangle(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(selectedDateLabel, AbsoluteLayoutFlags.All);
        dateLayer.Children.Add(selectedDateLabel);
        dateField.Children.Add(dateLayer);

        var dateUnderline = new BoxView
        {
            HeightRequest = 1,
            BackgroundColor = Color.FromHex("#393B52"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetColumnSpan(dateUnderline, 2);
        Grid.SetRow(dateUnderline, 1);
        dateField.Children.Add(dateUnderline);

        dateLayout.Children.Add(dateField);
        dateTimeGrid.Children.Add(dateLayout);

        var timeLayout = new StackLayout();
        Grid.SetColumn(timeLayout, 1);
        var timeTap = new TapGestureRecognizer();
        timeTap.Tapped += OpenTimePicker;
        timeLayout.GestureRecognizers.Add(timeTap);

        var timeField = new Grid
        {
            BackgroundColor = (Color)Resources["fieldColor"],
            HeightRequest = 44,
            RowSpacing = 0,
            ColumnSpacing = 0
        };
        timeField.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        timeField.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        timeField.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        timeField.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var clockIcon = new Image
        {
            HeightRequest = 15,
            WidthRequest = 16,
            Source = "clock.png",
            Margin = new Thickness(0, 0, 12, 0),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(clockIcon, 1);
        timeField.Children.Add(clockIcon);

        var timeLayer = new AbsoluteLayout { Margin = new Thickness(8, 0, 0, 0) };
        crashTimePicker.SetBinding(TimePicker.FormatProperty, new Binding("TimeFormat", converter: (IValueConverter)Resources["TimeFormatConverter"]));
        crashTimePicker.SetBinding(TimePicker.TimeProperty, new Binding("CrashTime", BindingMode.TwoWay));
        crashTimePicker.TextColor = Color.Transparent;
        crashTimePicker.BackgroundColor = Color.Transparent;
        AbsoluteLayout.SetLayoutBounds(crashTimePicker, new Rectangle(0.5, 0.5, 0.1, 0.1));
        AbsoluteLayout.SetLayoutFlags(crashTimePicker, AbsoluteLayoutFlags.All);
        timeLayer.Children.Add(crashTimePicker);

        var selectedTimeLabel = new Label
        {
            FontFamily = AppResource<string>("SF_SemiboldFont"),
            FontSize = 16,
            TextColor = Color.FromHex("#E2E1E4"),
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = (Color)Resources["fieldColor"],
            AutomationId = "2"
        };
        selectedTimeLabel.SetBinding(Label.TextProperty, "SelectedCrashTime");
        AbsoluteLayout.SetLayoutBounds(selectedTimeLabel, new Rectangle(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(selectedTimeLabel, AbsoluteLayoutFlags.All);
        timeLayer.Children.Add(selectedTimeLabel);
        timeField.Children.Add(timeLayer);

        var timeUnderline = new BoxView
        {
            HeightRequest = 1,
            BackgroundColor = Color.FromHex("#393B52"),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetColumnSpan(timeUnderline, 2);
        Grid.SetRow(timeUnderline, 1);
        timeField.Children.Add(timeUnderline);

        timeLayout.Children.Add(timeField);
        dateTimeGrid.Children.Add(timeLayout);
        detailsLayout.Children.Add(dateTimeGrid);

        // Buttons
        var buttonGrid = new Grid
        {
            Padding = new Thickness(0, 11, 0, 11),
            BackgroundColor = Color.FromHex("#131420")
        };
        AbsoluteLayout.SetLayoutBounds(buttonGrid, new Rectangle(0, 1, 1, -1));
        AbsoluteLayout.SetLayoutFlags(buttonGrid, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
        buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var cancelButton = new Button
        {
            Text = "Cancel",
            Visual = VisualMarker.Default,
            TextColor = Color.FromHex("#C6C8FC"),
            FontSize = 16,
            FontFamily = AppResource<string>("SF_MediumFont"),
            Padding = new Thickness(36, 4),
            HeightRequest = 34,
            BackgroundColor = Color.Transparent,
            BorderColor = Color.FromHex("#9597C1"),
            BorderWidth = 1,
            CornerRadius = 5,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 4, 0)
        };
        cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
        cancelButton.SetBinding(IsVisibleProperty, "IsEditMode");
        buttonGrid.Children.Add(cancelButton);

        var saveButton = new Button
        {
            Text = "Save",
            Visual = VisualMarker.Default,
            FontSize = 16,
            FontFamily = AppResource<string>("SF_MediumFont"),
            Padding = new Thickness(36, 4),
            HeightRequest = 34,
            BackgroundColor = Color.FromHex("#FF641E"),
            CornerRadius = 5,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 4, 0)
        };
        Grid.SetColumn(saveButton, 1);
        saveButton.SetBinding(Button.CommandProperty, "NextCommand");
        saveButton.SetBinding(IsVisibleProperty, "IsEditMode");
        buttonGrid.Children.Add(saveButton);

        var nextButton = new Button
        {
            Text = "Next",
            Visual = VisualMarker.Default,
            FontSize = 16,
            FontFamily = AppResource<string>("SF_MediumFont"),
            Padding = new Thickness(36, 4),
            HeightRequest = 34,
            BackgroundColor = Color.FromHex("#FF641E"),
            CornerRadius = 5,
            HorizontalOptions = LayoutOptions.EndAndExpand,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 4, 0)
        };
        Grid.SetColumn(nextButton, 1);
        nextButton.SetBinding(Button.CommandProperty, "NextCommand");
        nextButton.SetBinding(IsVisibleProperty, new Binding("IsEditMode", converter: AppResource<IValueConverter>("InverseBooleanConverter")));
        buttonGrid.Children.Add(nextButton);

        detailsLayout.Children.Add(buttonGrid);
        mainGrid.Children.Add(detailsLayout);
        rootLayout.Children.Add(mainGrid);

        var loader = new LoaderDialog();
        AbsoluteLayout.SetLayoutFlags(loader, AbsoluteLayoutFlags.All);
        loader.SetBinding(IsVisibleProperty, "IsBusy");
        AbsoluteLayout.SetLayoutBounds(loader, new Rectangle(0, 0, 1, 1));
        rootLayout.Children.Add(loader);

        Content = rootLayout;
    }

    private static DataTemplate CreateIncidentLocationTemplate()
    {
        // Each use of the map's info window gets a new white frame.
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
}
