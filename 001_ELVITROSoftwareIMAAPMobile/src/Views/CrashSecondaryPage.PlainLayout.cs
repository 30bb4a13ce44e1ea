/*
 * Builds the crash form page in code: mandatory field rows, a collapsible section of optional
 * fields toggled by the header label and arrow, edit, cancel and save buttons, and a busy
 * indicator over the scroll view. Page-level bindings and data triggers resolve against the view
 * model set in the constructor.
 */
using System;
using System.Resources;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class CrashSecondaryPage : ContentPage
    {
        public CrashSecondaryPage()
        {
            InitializeComponent();

            // Bindings created in InitializeComponent resolve against this context, so every path
            // must name a CrashSecondaryViewModel property; setting it afterwards lets all
            // bindings pick it up at once.
            BindingContext = new CrashSecondaryViewModel();
        }

        /// <summary>
        /// The loader's parentValues are filled before its template is attached, because each
        /// optional row searches them for resources and the named list.
        /// </summary>
        private void InitializeComponent()
        {
            page = this;

            var backButtonBehavior = new BackButtonBehavior();
            backButtonBehavior.SetBinding(BackButtonBehavior.CommandProperty, nameof(CrashSecondaryViewModel.ShowWarningOnBackCommand));
            Shell.SetBackButtonBehavior(this, backButtonBehavior);

            SetBinding(TitleProperty, nameof(CrashSecondaryViewModel.Title));

            mandatoryFieldsRepeater = new StackLayout();
            mandatoryFieldsRepeater.SetBinding(BindableLayout.ItemsSourceProperty, nameof(CrashSecondaryViewModel.FormFieldsMandatory));

            var moreDetailsHeader = new StackLayout { Orientation = StackOrientation.Horizontal };
            moreDetailsHeader.Triggers.Add(CreateDataTrigger(typeof(StackLayout), nameof(CrashSecondaryViewModel.HasNoMandatoryFields), true, IsVisibleProperty, false));

            lblMoreDetails = new Label { HorizontalOptions = LayoutOptions.StartAndExpand };
            var lblMoreDetailsTap = new TapGestureRecognizer();
            lblMoreDetailsTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CrashSecondaryViewModel.ShowMoreDetailsCommand));
            lblMoreDetails.GestureRecognizers.Add(lblMoreDetailsTap);
            lblMoreDetails.Triggers.Add(CreateDataTrigger(typeof(Label), nameof(CrashSecondaryViewModel.ShowMoreDetails), false, Label.TextProperty, "More details"));
            lblMoreDetails.Triggers.Add(CreateDataTrigger(typeof(Label), nameof(CrashSecondaryViewModel.ShowMoreDetails), true, Label.TextProperty, "Less details"));

            var moreDetailsArrow = new Label { Text = "\u25BC", HorizontalOptions = LayoutOptions.End };
            var moreDetailsArrowTap = new TapGestureRecognizer();
            moreDetailsArrowTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CrashSecondaryViewModel.ShowMoreDetailsCommand));
            moreDetailsArrow.GestureRecognizers.Add(moreDetailsArrowTap);
            moreDetailsArrow.Triggers.Add(CreateDataTrigger(typeof(Label), nameof(CrashSecondaryViewModel.ShowMoreDetails), false, RotationProperty, 0d));
            moreDetailsArrow.Triggers.Add(CreateDataTrigger(typeof(Label), nameof(CrashSecondaryViewModel.ShowMoreDetails), true, RotationProperty, 180d));

            moreDetailsHeader.Children.Add(lblMoreDetails);
            moreDetailsHeader.Children.Add(moreDetailsArrow);

            slMoreDetails = new StackLayout();
            slMoreDetails.SetBinding(IsVisibleProperty, nameof(CrashSecondaryViewModel.MoreDetailsOrHasNoMandatory));

            nonMandatoryFields = new StackLayout();
            nonMandatoryFields.SetBinding(BindableLayout.ItemsSourceProperty, nameof(CrashSecondaryViewModel.FormFieldsNotMandatory));
            slMoreDetails.Children.Add(nonMandatoryFields);

            // Each field is shown through its field control; the rows read these page resources.
            Resources.Add("verticalMargin", new Thickness(0, 14));
            Resources.Add("fieldShade", Color.FromRgb(24, 26, 43));
            BindableLayout.SetItemTemplate(mandatoryFieldsRepeater, CreateMandatoryFieldTemplate());
            var nonMandatoryFieldLoader = new NonMandatoryFieldItemTemplate();
            var nonMandatoryFieldTemplate = new DataTemplate(nonMandatoryFieldLoader.LoadDataTemplate);
            nonMandatoryFieldLoader.parentValues = new object[] { nonMandatoryFieldTemplate, nonMandatoryFields, slMoreDetails, this };
            nonMandatoryFieldLoader.root = this;
            BindableLayout.SetItemTemplate(nonMandatoryFields, nonMandatoryFieldTemplate);

            var saveViewButton = new Button { Text = "Edit" };
            saveViewButton.SetBinding(Button.CommandProperty, nameof(CrashSecondaryViewModel.SaveViewCommand));
            saveViewButton.Triggers.Add(CreateDataTrigger(typeof(Button), nameof(CrashSecondaryViewModel.IsEditMode), true, IsVisibleProperty, false));

            var cancelButton = new Button { Text = "Cancel" };
            cancelButton.SetBinding(Button.CommandProperty, nameof(CrashSecondaryViewModel.CancelCommand));
            cancelButton.SetBinding(IsVisibleProperty, nameof(CrashSecondaryViewModel.IsEditMode));

            var saveButton = new Button { Text = "Save" };
            saveButton.SetBinding(Button.CommandProperty, nameof(CrashSecondaryViewModel.SaveCommand));
            saveButton.SetBinding(IsVisibleProperty, nameof(CrashSecondaryViewModel.IsEditMode));

            var saveToolbarItem = new ToolbarItem { Text = "Save" };
            saveToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(CrashSecondaryViewModel.SaveCommand));
            saveToolbarItem.SetBinding(MenuItem.IsEnabledProperty, nameof(CrashSecondaryViewModel.IsEditMode));
            ToolbarItems.Add(saveToolbarItem);

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
            buttons.Children.Add(saveViewButton);
            buttons.Children.Add(cancelButton);
            buttons.Children.Add(saveButton);

            var mainLayout = new StackLayout { Padding = new Thickness(10) };
            mainLayout.Children.Add(mandatoryFieldsRepeater);
            mainLayout.Children.Add(moreDetailsHeader);
            mainLayout.Children.Add(slMoreDetails);
            mainLayout.Children.Add(buttons);

            svMain = new ScrollView { Content = mainLayout };

            var busyIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(CrashSecondaryViewModel.IsBusy));

            var root = new Grid();
            root.Children.Add(svMain);
            root.Children.Add(busyIndicator);

            Content = root;
        }

        /// <summary>
        /// Each trigger holds one setter that applies only while the bound value equals value,
        /// reverting when it differs.
        /// </summary>
        private static DataTrigger CreateDataTrigger(Type targetType, string path, object value, BindableProperty property, object setterValue)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(path),
                Value = value
            };
            // For example, ShowMoreDetails true sets the arrow's Rotation to 180, and false sets
            // it to 0.
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }
    }
}
