/*
 * Builds the crash secondary form page in code. It lays out a title bar with a back button, a
 * scrolling list of mandatory field items and a collapsible section of non-mandatory items. A
 * footer's buttons swap on IsEditMode, and a busy overlay covers the page. Nearly every element
 * binds by name to properties and commands on the binding context, so the view model must expose
 * those names. Key elements are registered in the page's name scope.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ContentPage = Xamarin.Forms.ContentPage;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using ELVITRO.Software.IMAAPMobile.Models;
using Page = Xamarin.Forms.Page;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Application = Xamarin.Forms.Application;
using ScrollView = Xamarin.Forms.ScrollView;
using VisualElement = Xamarin.Forms.VisualElement;
using Label = Xamarin.Forms.Label;
using Button = Xamarin.Forms.Button;
using System.Collections.Generic;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Resources;

namespace ELVITRO.Software.IMAAPMobile.Views
{
	public partial class CrashSecondaryPage : ContentPage
	{
		private CrashSecondaryViewModel viewModel;

		private CrashSecondaryPage page;
		private ScrollView svMain;
		private StackLayout mandatoryFieldsRepeater;
		private Label lblMoreDetails;
		private StackLayout slMoreDetails;
		private StackLayout nonMandatoryFields;

		public CrashSecondaryPage()
		{
			this.BindingContextChanged += CrashSecondaryPage_BindingContextChanged;
			this.BackgroundColor = Color.Transparent;
			InitializeComponent();

			On<iOS>().SetUseSafeArea(true);
			this.SetValue(NavigationPage.HasBackButtonProperty, false);

			viewModel = (CrashSecondaryViewModel)BindingContext;
			

		}

		private void InitializeComponent()
		{
			var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
			Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

			StyleClass = new List<string> { "app-page-bg" };
			On<iOS>().SetUseSafeArea(true);
			SetValue(NavigationPage.HasBackButtonProperty, false);

			// Title bar
			var titleView = new Grid();
			titleView.RowDefinitions.Add(new RowDefinition { Height = 24 });
			titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = 24 });
			titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var backButton = new ImageButton
			{
				Source = "back_arrow.png",
				HeightRequest = 24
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
				FontFamily = (string)GetStaticResource("SF_MediumFont")
			};
			Grid.SetColumn(titleLabel, 1);
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title", BindingMode.OneWay, (IValueConverter)GetStaticResource("InstanceSpecificLabelConverter")));
			titleView.Children.Add(titleLabel);

			NavigationPage.SetTitleView(this, titleView);

			// Page resources
			Resources.Add("verticalMargin", new Thickness(0, 14));
			Resources.Add("greyColor", Color.FromRgb(235, 235, 235));
			Resources.Add("fieldShade", Color.FromRgb(24, 26, 43));

			var collapseStyle = new Style(typeof(Label));
			collapseStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("greyColor") });
			collapseStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
			collapseStyle.Setters.Add(new Setter
			{
				Property = Label.FontFamilyProperty,
				Value = new OnPlatform<string>
				{
					Platforms =
					{
						new On { Platform = new List<string> { Device.iOS }, Value = GetStaticResource("SF_BoldFont") },
						new On { Platform = new List<string> { Device.Android }, Value = GetStaticResource("SF_BoldFont") }
					}
				}
			});
			collapseStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
			Resources.Add("collapse", collapseStyle);

			// Content
			var rootLayout = new AbsoluteLayout
			{
				StyleClass = new List<string> { "app-safearea-bg" }
			};

			var mainLayout = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 56)
			};
			AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

			svMain = new ScrollView
			{
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var contentLayout = new StackLayout
			{
				Padding = new Thickness(24, 10)
			};

			mandatoryFieldsRepeater = new StackLayout();
			mandatoryFieldsRepeater.SetBinding(BindableLayout.ItemsSourceProperty, "FormFieldsMandatory");
			contentLayout.Children.Add(mandatoryFieldsRepeater);

			var moreDetailsToggleLayout = new StackLayout
			{
				Margin = new Thickness(0, 45, 0, 0),
				Padding = new Thickness(0)
			};
			moreDetailsToggleLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoMandatoryFields", converter: (IValueConverter)GetStaticResource("InverseBooleanConverter")));

			var showMoreDetailsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				Padding = new Thickness(0),
				Margin = new Thickness(0)
			};
			var showMoreDetailsTap = new TapGestureRecognizer();
			showMoreDetailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMoreDetailsCommand");
			showMoreDetailsTap.Tapped += OnMoreDetailsClicked;
			showMoreDetailsLayout.GestureRecognizers.Add(showMoreDetailsTap);

			lblMoreDetails = new Label
			{
				Text = ImaapMobile.EnterMoreDetails,
				Style = (Style)GetStaticResource("collapse")
			};
			lblMoreDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreDetails", converter: (IValueConverter)GetStaticResource("InverseBooleanConverter")));
			showMoreDetailsLayout.Children.Add(lblMoreDetails);

			var collapseClosedImage = new Image
			{
				Source = "collapse_closed.png",
				WidthRequest = 16,
				HeightRequest = 9
			};
			collapseClosedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowMoreDetails", converter: (IValueConverter)GetStaticResource("InverseBooleanConverter")));
			showMoreDetailsLayout.Children.Add(collapseClosedImage);

			moreDetailsToggleLayout.Children.Add(showMoreDetailsLayout);

			var showLessDetailsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				Padding = new Thickness(0)
			};
			var showLessDetailsTap = new TapGestureRecognizer();
			showLessDetailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMoreDetailsCommand");
			showLessDetailsLayout.GestureRecognizers.Add(showLessDetailsTap);

			var lblLessDetails = new Label
			{
				Text = "Show Less Details",
				Style = (Style)GetStaticResource("collapse")
			};
			lblLessDetails.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreDetails");
			showLessDetailsLayout.Children.Add(lblLessDetails);

			var collapseOpenImage = new Image
			{
				Source = "collapse_open.png",
				WidthRequest = 16,
				HeightRequest = 9
			};
			collapseOpenImage.SetBinding(VisualElement.IsVisibleProperty, "ShowMoreDetails");
			showLessDetailsLayout.Children.Add(collapseOpenImage);

			moreDetailsToggleLayout.Children.Add(showLessDetailsLayout);

			moreDetailsToggleLayout.Children.Add(new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = Color.FromRgb(235, 235, 235)
			});

			contentLayout.Children.Add(moreDetailsToggleLayout);

			slMoreDetails = new StackLayout();
			slMoreDetails.SetBinding(VisualElement.IsVisibleProperty, "MoreDetailsOrHasNoMandatory");

			nonMandatoryFields = new StackLayout();
			nonMandatoryFields.SetBinding(BindableLayout.ItemsSourceProperty, "FormFieldsNotMandatory");
			slMoreDetails.Children.Add(nonMandatoryFields);

			contentLayout.Children.Add(slMoreDetails);

			svMain.Content = contentLayout;
			mainLayout.Children.Add(svMain);
			rootLayout.Children.Add(mainLayout);

			// Item templates
			BindableLayout.SetItemTemplate(mandatoryFieldsRepeater, CreateMandatoryFieldTemplate());

			var nonMandatoryFieldLoader = new NonMandatoryFieldItemTemplate();
			var nonMandatoryFieldTemplate = new DataTemplate(nonMandatoryFieldLoader.LoadDataTemplate);
			nonMandatoryFieldLoader.parentValues = new object[] { nonMandatoryFieldTemplate, nonMandatoryFields, slMoreDetails, contentLayout, svMain, mainLayout, rootLayout, this };
			nonMandatoryFieldLoader.root = this;
			BindableLayout.SetItemTemplate(nonMandatoryFields, nonMandatoryFieldTemplate);

			// Footer
			var footerGrid = new Grid
			{
				Padding = new Thickness(0, 11, 11, 16),
				BackgroundColor = Color.FromRgb(36, 37, 56)
			};
			AbsoluteLayout.SetLayoutBounds(footerGrid, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
			AbsoluteLayout.SetLayoutFlags(footerGrid, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var saveViewButton = new Button
			{
				Text = "Save & View",
				FontSize = 16,
				FontFamily = (string)GetStaticResource("SF_MediumFont"),
				Padding = new Thickness(19, 4),
				HeightRequest = 34,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.FromRgb(198, 200, 252),
				BorderWidth = 1,
				CornerRadius = 5,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(8, 0, 8, 0)
			};
			saveViewButton.SetBinding(Button.CommandProperty, "SaveViewCommand");
			saveViewButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditMode", converter: (IValueConverter)GetStaticResource("InverseBooleanConverter")));
			footerGrid.Children.Add(saveViewButton);

			var cancelButton = new Button
			{
				Text = "Cancel",
				FontSize = 16,
				FontFamily = (string)GetStaticResource("SF_MediumFont"),
				Padding = new Thickness(36, 4),
				HeightRequest = 34,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.FromRgb(198, 200, 252),
				BorderWidth = 1,
				CornerRadius = 5,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(8, 0, 8, 0)
			};
			cancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
			cancelButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditMode");
			footerGrid.Children.Add(cancelButton);

			var nextButton = new Button
			{
				Text = "Next",
				FontSize = 16,
				FontFamily = (string)GetStaticResource("SF_MediumFont"),
				Padding = new Thickness(36, 4),
				HeightRequest = 34,
				StyleClass = new List<string> { "app-button-bg" },
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(8, 0, 8, 0)
			};
			Grid.SetColumn(nextButton, 1);
			nextButton.SetBinding(Button.CommandProperty, "SaveCommand");
			nextButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditMode", converter: (IValueConverter)GetStaticResource("InverseBooleanConverter")));
			footerGrid.Children.Add(nextButton);

			var saveButton = new Button
			{
				Text = "Save",
				FontSize = 16,
				FontFamily = (string)GetStaticResource("SF_MediumFont"),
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
			footerGrid.Children.Add(saveButton);

			rootLayout.Children.Add(footerGrid);

			// Busy overlay
			var loader = new LoaderDialog();
			AbsoluteLayout.SetLayoutFlags(loader, AbsoluteLayoutFlags.All);
			loader.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
			AbsoluteLayout.SetLayoutBounds(loader, new Rectangle(0, 0, 1, 1));
			rootLayout.Children.Add(loader);

			Content = rootLayout;

			page = this;
			RegisterName(nameScope, "page", this);
			RegisterName(nameScope, "svMain", svMain);
			RegisterName(nameScope, "mandatoryFieldsRepeater", mandatoryFieldsRepeater);
			RegisterName(nameScope, "lblMoreDetails", lblMoreDetails);
			RegisterName(nameScope, "slMoreDetails", slMoreDetails);
			RegisterName(nameScope, "nonMandatoryFields", nonMandatoryFields);
		}

		private static void RegisterName(Xamarin.Forms.Internals.INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName(name, element);
			// An existing StyleId is kept, so the registered name only fills in a blank one.
			if (element.StyleId == null)
			{
				element.StyleId = name;
			}
		}

		private object GetStaticResource(string key)
		{
			// Page resources win over application ones. "greyColor" resolves here only because
			// InitializeComponent adds it before the collapse style looks it up.
			if (Resources.TryGetValue(key, out var value))
			{
				return value;
			}
			// Throws KeyNotFoundException when the key exists in neither dictionary; an
			// OnPlatform font gives its value for this platform.
			value = Application.Current.Resources[key];
			return value is OnPlatform<string> onPlatform ? (string)onPlatform : value;
		}

		private void CrashSecondaryPage_BindingContextChanged(object sender, EventArgs e)
		{
			
		}
	}
}
