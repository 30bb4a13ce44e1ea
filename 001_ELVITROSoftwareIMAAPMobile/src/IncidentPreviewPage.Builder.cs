/*
 * Builds the incident preview page in code: a title bar, then a popover whose base shows a map and
 * whose sliding panel shows location, incident details and attachments, then an action bar and a
 * loader overlay. Each control binds by path to an IncidentPreviewViewModel, which the constructor
 * creates after the tree is built and which is told when the page appears and disappears. Colours
 * and fonts come from Resource<T>, which checks the page's own dictionary before the
 * application's.
 */
using FFImageLoading.Forms;
using Naxam.Controls.Forms;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarain.Form.ComplexViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using XF.Material.Forms.UI.Dialogs;

namespace ELVITRO.Software.IMAAPMobile
{
    #region Documentation
    /// <summary>
    /// Incident preview.
    /// </summary>
	#endregion Documentation
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentPreviewPage : ContentPage
    {
        private IncidentPreviewPage page;
        private MapView Map;
        private ViewCell ctrl;
        private Xamarin.Forms.ScrollView pageScroll;
        private RepeaterControl attachmentList;

        public IncidentPreviewPage()
        {
            InitializeComponent();
            this.BindingContext = new IncidentPreviewViewModel(this);
            this.SetDynamicResource(StyleProperty, "app-page-bg");
            On<iOS>().SetUseSafeArea(true);
            // Relies on InitializeComponent having set page to this; before that call, page is
            // null.
            this.page.SetValue(Xamarin.Forms.NavigationPage.HasBackButtonProperty, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is IncidentPreviewViewModel vm)
            {
                vm.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            if (this.BindingContext is IncidentPreviewViewModel vm)
            {
                vm.OnDisAppearing();
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// Page resources are assigned first so later lookups of textLightGrey and textPaleGrey
        /// find them here.
        /// </summary>
        private void InitializeComponent()
        {
            this.page = this;

            this.Resources = new ResourceDictionary
            {
                { "textLightGrey", Color.FromRgb(104, 105, 127) },
                { "textPaleGrey", Color.FromRgb(249, 247, 249) },
                { "CountToTextConverter", new CountToTextConverter() },
                { "InverseBoolConverter", ((IMarkupExtension)new InverseBoolConverter()).ProvideValue(null) },
                { "Base64Converter", new Base64ToImageConverter() }
            };

            this.StyleClass = new List<string> { "app-page-bg" };
            this.On<iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Title bar
            var titleGrid = new Grid();
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 24 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var backButton = new ImageButton
            {
                Source = "back_arrow.png",
                HeightRequest = 24
            };
            backButton.SetBinding(ImageButton.CommandProperty, "GotoCrashListingCommand");
            titleGrid.Children.Add(backButton);

            var titleLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 18,
                Margin = new Thickness(9, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = this.Resource<string>("SF_BoldFont"),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, new Binding(".", converter: this.Resource<IValueConverter>("InstanceSpecificLabelConverter"), source: ImaapMobile.TitleCrashSummary));
            titleGrid.Children.Add(titleLabel);

            var titleActions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(titleActions, 2);
            var editButton = new ImageButton
            {
                Source = "edit.png",
                WidthRequest = 19,
                HeightRequest = 19,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            editButton.SetBinding(ImageButton.CommandProperty, "EditIncidentCommand");
            editButton.SetBinding(IsVisibleProperty, "CanEditIncident");
            titleActions.Children.Add(editButton);
            titleGrid.Children.Add(titleActions);

            Xamarin.Forms.NavigationPage.SetTitleView(this, titleGrid);

            // Page content
            var mainGrid = new Grid
            {
                BackgroundColor = Color.FromRgb(19, 20, 32),
                RowSpacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var popover = new PopoverView();
            popover.SetValue(PopoverView.MinHeightProperty, 0.6);
            popover.SetValue(PopoverView.PopoverBgProperty, Color.FromRgb(19, 20, 32));
            popover.SetValue(PopoverView.ClipBaseViewProperty, true);

            // Map
            this.Map = new MapView();
            this.Map.SetValue(MapView.ShowUserLocationProperty, false);
            this.Map.SetBinding(MapView.CenterProperty, "CenterLocation");
            this.Map.SetBinding(MapView.AnnotationsProperty, "Annotations");
            this.Map.SetBinding(MapView.ZoomLevelProperty, "ZoomLevel");
            this.Map.SetValue(MapView.InfoWindowTemplateProperty, new DataTemplate(this.CreateInfoWindowView));
            popover.SetValue(PopoverView.BaseTemplateProperty, new ViewCell { View = this.Map });

            // Drag handle
            var handle = new BoxView
            {
                BackgroundColor = Color.FromRgb(216, 216, 216),
                Opacity = 0.3,
                CornerRadius = 2,
                WidthRequest = 21,
                HeightRequest = 4,
                HorizontalOptions = LayoutOptions.Center
            };
            this.ctrl = new ViewCell
            {
                View = new ContentView
                {
                    Padding = new Thickness(0, 15),
                    Content = handle
                }
            };
            popover.SetValue(PopoverView.HandlerTemplateProperty, this.ctrl);

            // Details
            var detailsStack = new StackLayout
            {
                Padding = new Thickness(16),
                Spacing = 8
            };

            // Location and time panel
            var locationGrid = new Grid
            {
                RowSpacing = 16,
                ColumnSpacing = 16
            };
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 12 });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            locationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            locationGrid.Children.Add(new Image { Source = "gps_location_icon.png" });

            var calendarImage = new Image { Source = "grey_calendar.png" };
            Grid.SetRow(calendarImage, 1);
            locationGrid.Children.Add(calendarImage);

            var coordinatesStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(coordinatesStack, 1);
            var latitudeLabel = new Label
            {
                FontSize = 15,
                FontFamily = this.Resource<string>("SF_MediumFont")
            };
            latitudeLabel.SetBinding(Label.TextProperty, new Binding("CrashDetails.Latitude", stringFormat: "X {0}º,"));
            coordinatesStack.Children.Add(latitudeLabel);
            var longitudeLabel = new Label
            {
                FontSize = 15,
                FontFamily = this.Resource<string>("SF_MediumFont")
            };
            longitudeLabel.SetBinding(Label.TextProperty, new Binding("CrashDetails.Longitude", stringFormat: "Y {0}º"));
            coordinatesStack.Children.Add(longitudeLabel);
            locationGrid.Children.Add(coordinatesStack);

            var dateStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(dateStack, 1);
            Grid.SetRow(dateStack, 1);
            var dateLabel = new Label
            {
                FontSize = 15,
                FontFamily = this.Resource<string>("SF_MediumFont")
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("CrashDetails.CrashDate", stringFormat: "{0},"));
            dateStack.Children.Add(dateLabel);
            var timeLabel = new Label
            {
                FontSize = 15,
                FontFamily = this.Resource<string>("SF_MediumFont")
            };
            timeLabel.SetBinding(Label.TextProperty, "CrashDetails.CrashTime");
            dateStack.Children.Add(timeLabel);
            locationGrid.Children.Add(dateStack);

            var pathImage = new Image { Source = "path.png" };
            Grid.SetRowSpan(pathImage, 2);
            Grid.SetColumn(pathImage, 2);
            locationGrid.Children.Add(pathImage);

            detailsStack.Children.Add(new Frame
            {
                CornerRadius = 6,
                BackgroundColor = this.Resource<Color>("panelDarkBlue"),
                Padding = new Thickness(16),
                Content = locationGrid
            });

            // Incident details panel
            var incidentStack = new StackLayout { Spacing = 20 };
            var incidentGrid = new Grid { RowSpacing = 6 };
            incidentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            incidentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

            incidentGrid.Children.Add(new Label
            {
                Text = "Incident Details",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                FontFamily = this.Resource<string>("SF_BoldFont")
            });

            var refNumberLabel = new Label
            {
                TextColor = this.Resource<Color>("textLightGrey"),
                FontSize = 14,
                FontFamily = this.Resource<string>("SF_MediumFont")
            };
            Grid.SetRow(refNumberLabel, 1);
            refNumberLabel.SetBinding(Label.TextProperty, new Binding("CrashDetails.CrashRefNumber", stringFormat: "Ref. No - {0}"));
            incidentGrid.Children.Add(refNumberLabel);

            var areaStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 20
            };
            Grid.SetRow(areaStack, 2);
            var areaLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = this.Resource<string>("SF_SemiboldFont"),
                FontSize = 16
            };
            areaLabel.SetBinding(Label.TextProperty, "CrashDetails.TestBedArea");
            areaStack.Children.Add(areaLabel);
            var severityLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = this.Resource<string>("SF_SemiboldFont"),
                FontSize = 16
            };
            severityLabel.SetBinding(Label.TextProperty, "CrashDetails.CrashSeverity");
            areaStack.Children.Add(severityLabel);
            incidentGrid.Children.Add(areaStack);
            incidentStack.Children.Add(incidentGrid);

            var descriptionLabel = new Label
            {
                MaxLines = 2,
                FontSize = 14,
                TextColor = this.Resource<Color>("textPaleGrey")
            };
            descriptionLabel.SetBinding(Label.TextProperty, "CrashDetails.CrashDescription");
            incidentStack.Children.Add(descriptionLabel);

            detailsStack.Children.Add(new Frame
            {
                CornerRadius = 6,
                BackgroundColor = this.Resource<Color>("panelDarkBlue"),
                Padding = new Thickness(16),
                Content = incidentStack
            });

            // Attachments panel
            var attachmentStack = new StackLayout { Spacing = 20 };
            var attachmentGrid = new Grid();
            attachmentGrid.Children.Add(new Label
            {
                Text = ImaapMobile.AttachmentsLabel,
                TextColor = this.Resource<Color>("textPaleGrey"),
                FontSize = 14,
                Padding = new Thickness(0, 0, 8, 0)
            });

            this.attachmentList = new RepeaterControl();
            this.attachmentList.SetBinding(RepeaterControl.ItemsSourceProperty, "AttachmentDetails");
            this.attachmentList.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
            this.attachmentList.SetValue(RepeaterControl.ItemTemplateProperty, new DataTemplate(this.CreateAttachmentView));
            attachmentGrid.Children.Add(new Xamarin.Forms.ScrollView { Content = this.attachmentList });
            attachmentStack.Children.Add(attachmentGrid);

            detailsStack.Children.Add(new Frame
            {
                CornerRadius = 6,
                BackgroundColor = this.Resource<Color>("panelDarkBlue"),
                Padding = new Thickness(16),
                Content = attachmentStack
            });

            this.pageScroll = new Xamarin.Forms.ScrollView { Content = detailsStack };
            popover.SetValue(PopoverView.PopoverTemplateProperty, new ViewCell { View = this.pageScroll });
            mainGrid.Children.Add(popover);

            // Actions
            var actionBar = new FlexLayout
            {
                Direction = FlexDirection.RowReverse,
                HeightRequest = 40,
                JustifyContent = FlexJustify.SpaceBetween,
                Padding = new Thickness(17, 11),
                BackgroundColor = this.Resource<Color>("panelDarkBlue")
            };
            Grid.SetRow(actionBar, 1);
            actionBar.SetBinding(IsVisibleProperty, "CanEditIncident");

            var submitButton = new Button
            {
                Text = ImaapMobile.Submit,
                CornerRadius = 5,
                WidthRequest = 104,
                BackgroundColor = this.Resource<Color>("ButtonBg"),
                Padding = new Thickness(0)
            };
            submitButton.SetBinding(Button.CommandProperty, "SubmitIncidentCommand");
            actionBar.Children.Add(submitButton);

            var saveAsDraftButton = new Button
            {
                Text = ImaapMobile.SaveAsDraft,
                WidthRequest = 104,
                TextColor = this.Resource<Color>("btnBorderBlush"),
                BackgroundColor = Color.Transparent,
                CornerRadius = 5,
                BorderWidth = 1,
                BorderColor = this.Resource<Color>("btnBorderBlush"),
                Padding = new Thickness(0)
            };
            saveAsDraftButton.SetBinding(Button.CommandProperty, "SaveAsDraftIncidentCommand");
            actionBar.Children.Add(saveAsDraftButton);

            var cancelButton = new Button
            {
                TextColor = this.Resource<Color>("btnBorderBlush"),
                Text = ImaapMobile.Cancel,
                WidthRequest = 104,
                BackgroundColor = Color.Transparent,
                CornerRadius = 5,
                BorderWidth = 1,
                BorderColor = this.Resource<Color>("btnBorderBlush"),
                Padding = new Thickness(0)
            };
            cancelButton.SetBinding(Button.CommandProperty, "DeleteIncidentCommand");
            actionBar.Children.Add(cancelButton);

            mainGrid.Children.Add(actionBar);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainGrid);

            var loader = new LoaderDialog();
            loader.SetBinding(LoaderDialog.MessageProperty, "LoaderMessage");
            loader.SetBinding(IsVisibleProperty, "IsBusy");
            rootLayout.Children.Add(loader);

            this.Content = rootLayout;
        }

        private T Resource<T>(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out object value))
            {
                // An entry of another type makes this cast throw.
                return (T)value;
            }

            return (T)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
