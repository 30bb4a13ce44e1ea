/*
 * Builds the casualty entry page entirely in code, binding every control to view-model properties
 * by name: a vehicle picker, a repeater of mandatory fields, a collapsible section of optional
 * fields, a button bar whose buttons follow add or edit mode, and a busy overlay bound to IsBusy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CasualtyPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Assigned in InitializeComponent and registered in its name scope under the same names.
        /// </summary>
        private ScrollView svMain;
        private StackLayout mandatoryFieldsRepeater;
        private Label lblMoreDetails;
        private StackLayout slMoreDetails;
        private StackLayout nonMandatoryFields;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CasualtyPage class.
        /// </summary>
        public CasualtyPage()
        {
            try
            {
                // Any failure is logged, not rethrown, so the page can end up with partial
                // content.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageHelper.LogException(ex);
            }
        }
        #endregion

        #region Layout

        /// <summary>
        /// Builds the page layout.
        /// </summary>
        private void InitializeComponent()
        {
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

            var mediumFont = (string)(OnPlatform<string>)Application.Current.Resources["SF_MediumFont"];
            var boldFont = Application.Current.Resources["SF_BoldFont"];
            var inverseBooleanConverter = (IValueConverter)Application.Current.Resources["InverseBooleanConverter"];

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasBackButton(this, false);
            StyleClass = new List<string> { "app-page-bg" };

            // Title bar
            var titleView = new Grid
            {
                Padding = new Thickness(0, 0, 16, 0),
                RowDefinitions = { new RowDefinition { Height = 24 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 24 },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var backButton = new ImageButton
            {
                Source = "back_arrow.png",
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            backButton.SetBinding(ImageButton.CommandProperty, "ShowWarningOnBackCommand");
            titleView.Children.Add(backButton);

            var titleLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 18,
                Margin = new Thickness(9, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = mediumFont
            };
            Grid.SetColumn(titleLabel, 1);
            titleLabel.SetBinding(Label.TextProperty, "Title", BindingMode.OneWay);
            titleView.Children.Add(titleLabel);

            var addCasualtyButton = new ImageButton
            {
                Source = "add_more.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(addCasualtyButton, 2);
            addCasualtyButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddCasualtyVisible");
            addCasualtyButton.SetBinding(ImageButton.CommandProperty, "AddCasualtyCommand");
            titleView.Children.Add(addCasualtyButton);

            NavigationPage.SetTitleView(this, titleView);

            // Page resources
            var fieldShade = Color.FromRgb(24, 26, 43);
            var greyColor = Color.FromRgb(235, 235, 235);

            Resources.Add("verticalMargin", new Thickness(0, 14));
            Resources.Add("fieldShade", fieldShade);
            Resources.Add("greyColor", greyColor);

            var boldFontFamily = new OnPlatform<string>
            {
                Platforms =
                {
                    new On { Platform = new List<string> { Device.iOS }, Value = boldFont },
                    new On { Platform = new List<string> { Device.Android }, Value = boldFont }
                }
            };

            var collapseStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = greyColor },
                    new Setter { Property = Label.FontSizeProperty, Value = 16d },
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFontFamily },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand }
                }
            };
            Resources.Add("collapse", collapseStyle);

            // Content
            var rootLayout = new AbsoluteLayout { StyleClass = new List<string> { "app-safearea-bg" } };

            var mainLayout = new StackLayout { Margin = new Thickness(0, 0, 0, 56) };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            svMain = new ScrollView { VerticalOptions = LayoutOptions.StartAndExpand };
            var contentLayout = new StackLayout { Padding = new Thickness(24, 10) };

            var vehicleLayout = new StackLayout();
            vehicleLayout.Children.Add(new Label { Text = "Associated Vehicle Number*" });
            var vehiclePicker = new Picker();
            vehiclePicker.SetBinding(Picker.ItemsSourceProperty, "AssociatedVehicles");
            vehiclePicker.ItemDisplayBinding = new Binding("AssociatedVehicleName");
            vehiclePicker.SetBinding(Picker.SelectedIndexProperty, "SelectedVehicleIndex", BindingMode.TwoWay);
            vehiclePicker.BackgroundColor = fieldShade;
            vehiclePicker.SelectedIndexChanged += OnSelectedIndexChanged;
            vehiclePicker.AutomationId = "0";
            vehicleLayout.Children.Add(vehiclePicker);
            contentLayout.Children.Add(vehicleLayout);

            mandatoryFieldsRepeater = new StackLayout();
            mandatoryFieldsRepeater.SetBinding(BindableLayout.ItemsSourceProperty, "FormFieldsMandatory");
            BindableLayout.SetItemTemplate(mandatoryFieldsRepeater, CreateMandatoryFieldTemplate());
            contentLayout.Children.Add(mandatoryFieldsRepeater);

            var moreDetailsToggle = new StackLayout { Margin = new Thickness(0, 45, 0, 0), Padding = new Thickness(0) };
            moreDetailsToggle.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoMandatoryCasualtyFields", converter: inverseBooleanConverter));

            var showMoreLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            var showMoreTap = new TapGestureRecognizer();
            showMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMoreDetailsCommand");
            showMoreTap.Tapped += OnMoreDetailsClicked;
            showMoreLayout.GestureRecognizers.Add(showMoreTap);

            lblMoreDetails = new Label { Text = ImaapMobile.EnterMoreDetails, Style = collapseStyle };
            lblMoreDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreCasualtyDetails", converter: inverseBooleanConverter));
            showMoreLayout.Children.Add(lblMoreDetails);

            var collapsedImage = new Image { Source = "collapse_closed.png", WidthRequest = 16, HeightRequest = 9 };
            collapsedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreCasualtyDetails", converter: inverseBooleanConverter));
            showMoreLayout.Children.Add(collapsedImage);
            moreDetailsToggle.Children.Add(showMoreLayout);

            var showLessLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Padding = new Thickness(0)
            };
            var showLessTap = new TapGestureRecognizer();
            showLessTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMoreDetailsCommand");
            showLessLayout.GestureRecognizers.Add(showLessTap);

            var showLessLabel = new Label { Text = "Show Less Details", Style = collapseStyle };
            showLessLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreCasualtyDetails");
            showLessLayout.Children.Add(showLessLabel);

            var expandedImage = new Image { Source = "collapse_open.png", WidthRequest = 16, HeightRequest = 9 };
            expandedImage.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreCasualtyDetails");
            showLessLayout.Children.Add(expandedImage);
            moreDetailsToggle.Children.Add(showLessLayout);

            moreDetailsToggle.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = Color.FromRgb(235, 235, 235) });
            contentLayout.Children.Add(moreDetailsToggle);

            slMoreDetails = new StackLayout();
            slMoreDetails.SetBinding(VisualElement.IsVisibleProperty, "MoreCasualtyDetailsOrHasNoMandatory");

            nonMandatoryFields = new StackLayout();
            nonMandatoryFields.SetBinding(BindableLayout.ItemsSourceProperty, "FormFieldsNotMandatory");
            BindableLayout.SetItemTemplate(nonMandatoryFields, CreateNonMandatoryFieldTemplate());
            slMoreDetails.Children.Add(nonMandatoryFields);
            contentLayout.Children.Add(slMoreDetails);

            svMain.Content = contentLayout;
            mainLayout.Children.Add(svMain);
            rootLayout.Children.Add(mainLayout);

            // Button bar
            var outlineColor = Color.FromRgb(198, 200, 252);

            var buttonBar = new Grid
            {
                Padding = new Thickness(0, 11, 11, 16),
                BackgroundColor = Color.FromRgb(36, 37, 56),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            AbsoluteLayout.SetLayoutBounds(buttonBar, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(buttonBar, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            var saveViewButton = new Button
            {
                Text = "Save & View",
                FontSize = 16,
                FontFamily = mediumFont,
                Padding = new Thickness(19, 4),
                HeightRequest = 34,
                BackgroundColor = Color.Transparent,
                BorderColor = outlineColor,
                BorderWidth = 1,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            saveViewButton.SetBinding(Button.CommandProperty, "SaveViewCommand");
            saveViewButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddMode");
            buttonBar.Children.Add(saveViewButton);

            var cancelButton = new Button
            {
                Text = "Cancel",
                FontSize = 16,
                FontFamily = mediumFont,
                Padding = new Thickness(36, 4),
                HeightRequest = 34,
                BackgroundColor = Color.Transparent,
                BorderColor = outlineColor,
                BorderWidth = 1,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditMode");
            buttonBar.Children.Add(cancelButton);

            var nextButton = new Button
            {
                Text = "Next",
                FontSize = 16,
                FontFamily = mediumFont,
                Padding = new Thickness(36, 4),
                HeightRequest = 34,
                StyleClass = new List<string> { "app-button-bg" },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(nextButton, 1);
            nextButton.SetBinding(Button.CommandProperty, "SaveCommand");
            nextButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddMode");
            buttonBar.Children.Add(nextButton);

            var saveButton = new Button
            {
                Text = "Save",
                FontSize = 16,
                FontFamily = mediumFont,
                Padding = new Thickness(36, 4),
                HeightRequest = 34,
                StyleClass = new List<string> { "app-button-bg" },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(saveButton, 1);
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
            saveButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditMode");
            buttonBar.Children.Add(saveButton);

            var completeButton = new Button
            {
                Text = "Complete",
                FontSize = 15,
                FontFamily = mediumFont,
                Padding = new Thickness(36, 4),
                HeightRequest = 34,
                StyleClass = new List<string> { "app-button-bg" },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(8, 0, 10, 0)
            };
            Grid.SetColumn(completeButton, 1);
            completeButton.SetBinding(Button.CommandProperty, "SaveViewCommand");
            completeButton.SetBinding(VisualElement.IsVisibleProperty, "IsCompleteButtonVisible");
            buttonBar.Children.Add(completeButton);

            rootLayout.Children.Add(buttonBar);

            // Busy indicator
            var loaderDialog = new LoaderDialog();
            AbsoluteLayout.SetLayoutFlags(loaderDialog, AbsoluteLayoutFlags.All);
            loaderDialog.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            AbsoluteLayout.SetLayoutBounds(loaderDialog, new Rectangle(0, 0, 1, 1));
            rootLayout.Children.Add(loaderDialog);

            Content = rootLayout;

            nameScope.RegisterName("page", this);
            nameScope.RegisterName("svMain", svMain);
            nameScope.RegisterName("mandatoryFieldsRepeater", mandatoryFieldsRepeater);
            nameScope.RegisterName("lblMoreDetails", lblMoreDetails);
            nameScope.RegisterName("slMoreDetails", slMoreDetails);
            nameScope.RegisterName("nonMandatoryFields", nonMandatoryFields);
        }
        #endregion
    }
}
