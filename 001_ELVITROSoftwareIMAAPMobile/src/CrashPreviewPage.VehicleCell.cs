/*
 * Builds, in code, the row template for the page's vehicle list. Each call returns a new ViewCell
 * whose framed card holds a delete action beside the vehicle's number, plate and type. Labels bind
 * to the row item's properties. The delete visibility, the selection command and all gesture
 * handlers go through the owning page in root, so root must be set before LoadDataTemplate runs.
 * Fonts and a margin come from resources looked up first on the page, then on the application.
 */
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
	public partial class CrashPreviewPage : ContentPage
	{
		private sealed partial class VehicleCellTemplate
		{
			/// <summary>
			/// Owning page whose handlers, BindingContext and named elements every built cell uses;
			/// it must be non-null before LoadDataTemplate is called.
			/// </summary>
			internal CrashPreviewPage root;

			/// <summary>
			/// Creates a fresh element tree on each call, so no view is shared between rows, and
			/// returns the finished ViewCell.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// textColor is reused by every text label with a set color; deleteColor is reused
				// by both the delete background and the delete image background.
				var textColor = new Color(0.9215686321258545, 0.9215686321258545, 0.9215686321258545, 1.0);
				var deleteColor = new Color(0.0470588244497776, 0.3137255012989044, 0.7372549176216125, 1.0);

				var cell = new ViewCell();
				// Each cell gets its own NameScope, so "menu" and "vehicles" can be registered in
				// every row without clashing with each other or with the page.
				var nameScope = new NameScope();
				NameScope.SetNameScope(cell, nameScope);

				var menu = new StackLayout
				{
					StyleId = "menu",
					Orientation = StackOrientation.Horizontal,
					Spacing = 0.0,
					Margin = new Thickness(0.0),
					WidthRequest = 86.0,
					Padding = new Thickness(0.0),
					HorizontalOptions = LayoutOptions.Start
				};
				((INameScope)nameScope).RegisterName("menu", menu);

				var vehicles = new StackLayout
				{
					StyleId = "vehicles",
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(14.0),
					Margin = new Thickness(0.0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0.0
				};
				((INameScope)nameScope).RegisterName("vehicles", vehicles);

				var frame = new Frame
				{
					CornerRadius = 6f,
					BackgroundColor = new Color(0.1411764770746231, 0.14509804546833038, 0.21960784494876862, 1.0),
					Margin = new Thickness(0.0, 0.0, 0.0, 2.0),
					Padding = new Thickness(0.0),
					IsClippedToBounds = true,
					MinimumHeightRequest = 68.0
				};

				var content = new StackLayout
				{
					Spacing = 0.0,
					Padding = new Thickness(0.0),
					Orientation = StackOrientation.Horizontal
				};
				// Resolved through FindStaticResource, so a missing key throws
				// KeyNotFoundException while this cell is being built.
				content.Margin = (Thickness)FindStaticResource(contextMenuMarginStatic);
				content.WidthRequest = 86.0;
				content.HeightRequest = 80.0;

				// Delete action revealed by swiping the vehicle card
				var deleteAction = new StackLayout
				{
					Margin = new Thickness(0.0),
					Padding = new Thickness(0.0),
					Spacing = 0.0,
					BackgroundColor = deleteColor
				};
				// The binding source is the page, so the path is read from the page's view model
				// rather than the row item, and the delete action is shown or hidden for every row
				// at once.
				deleteAction.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.CanDeleteVehicleRecord", source: root));
				var deleteTap = new TapGestureRecognizer();
				deleteTap.Tapped += root.DisplayVehicleDeleteAlert;
				deleteAction.GestureRecognizers.Add(deleteTap);

				var deleteContent = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center,
					Spacing = 0.0,
					Margin = new Thickness(26.0, 22.0, 26.0, 17.0)
				};

				var deleteImage = new Image
				{
					BackgroundColor = deleteColor,
					StyleClass = new List<string>(1) { "app-context-bg" },
					Source = ImageSource.FromFile("delete.png"),
					VerticalOptions = LayoutOptions.End,
					HorizontalOptions = LayoutOptions.Center,
					WidthRequest = 18.0,
					HeightRequest = 18.0
				};
				deleteContent.Children.Add(deleteImage);

				var deleteLabel = new Label
				{
					Text = "Delete",
					HorizontalOptions = LayoutOptions.Center,
					FontSize = 11.0,
					VerticalOptions = LayoutOptions.Start,
					Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
				};
				deleteContent.Children.Add(deleteLabel);

				deleteAction.Children.Add(deleteContent);
				menu.Children.Add(deleteAction);
				content.Children.Add(menu);

				// Vehicle card gestures
				var swipe = new SwipeGestureRecognizer();
				swipe.Swiped += root.SwipeGestureRecognizerSwipedFromVehicleList;
				swipe.Direction = SwipeDirection.Right;
				// The explicit cast uses OnPlatform's conversion for the running platform, so the
				// right-swipe handler is attached on iOS and the pan handler below on Android.
				var swipeOnPlatform = new OnPlatform<SwipeGestureRecognizer>();
				swipeOnPlatform.Platforms.Add(new On { Platform = new List<string>(1) { "iOS" }, Value = swipe });
				vehicles.GestureRecognizers.Add((SwipeGestureRecognizer)swipeOnPlatform);

				var pan = new PanGestureRecognizer();
				pan.PanUpdated += root.PanGestureRecognizerSwipedFromVehicleList;
				var panOnPlatform = new OnPlatform<PanGestureRecognizer>();
				panOnPlatform.Platforms.Add(new On { Platform = new List<string>(1) { "Android" }, Value = pan });
				vehicles.GestureRecognizers.Add((PanGestureRecognizer)panOnPlatform);

				// Both this tap and selectTap are attached to the same card layout.
				var clearSwipeTap = new TapGestureRecognizer();
				clearSwipeTap.Tapped += root.ClearSwipeEvent;
				vehicles.GestureRecognizers.Add(clearSwipeTap);

				var selectTap = new TapGestureRecognizer();
				// The command is resolved on vehicleList's BindingContext, the page-level model,
				// because the card's own BindingContext is the row item, which has no
				// SelectVehicleCommand.
				selectTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: root.FindByName<object>("vehicleList")));
				selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectVehicleCommand"));
				// Passes the row item itself, taken from the card's BindingContext, as the
				// argument to SelectVehicleCommand.
				selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: vehicles));
				vehicles.GestureRecognizers.Add(selectTap);

				// Vehicle details
				var details = new StackLayout
				{
					Spacing = 5.0
				};

				var vehicleNumberLabel = new Label
				{
					TextColor = textColor,
					FontSize = 15.0
				};
				vehicleNumberLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehicleNumber));
				vehicleNumberLabel.FontFamily = (OnPlatform<string>)FindStaticResource("SF_MediumFont");
				details.Children.Add(vehicleNumberLabel);

				var plateAndType = new StackLayout
				{
					Orientation = StackOrientation.Horizontal
				};

				var vehiclePlateNumberLabel = new Label
				{
					TextColor = textColor,
					FontSize = 12.0
				};
				vehiclePlateNumberLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehiclePlateNumber));
				vehiclePlateNumberLabel.FontFamily = (OnPlatform<string>)FindStaticResource("SF_MediumFont");
				plateAndType.Children.Add(vehiclePlateNumberLabel);

				var separatorLabel = new Label
				{
					Text = " • ",
					TextColor = textColor,
					FontSize = 12.0
				};
				separatorLabel.FontFamily = (OnPlatform<string>)FindStaticResource("SF_MediumFont");
				// The " • " separator is shown only when IsAllVehicleDataAvailable is true, so the
				// plate and type are not split by a separator otherwise.
				separatorLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(VehiclesViewType.IsAllVehicleDataAvailable));
				plateAndType.Children.Add(separatorLabel);

				var vehicleTypeLabel = new Label
				{
					TextColor = textColor,
					FontSize = 12.0
				};
				vehicleTypeLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehicleType));
				vehicleTypeLabel.FontFamily = (OnPlatform<string>)FindStaticResource("SF_MediumFont");
				plateAndType.Children.Add(vehicleTypeLabel);

				details.Children.Add(plateAndType);
				vehicles.Children.Add(details);
				content.Children.Add(vehicles);

				// content holds menu first and vehicles second, so the delete action sits to the
				// left of the vehicle details inside the clipped frame.
				frame.Content = content;
				cell.View = frame;
				return cell;
			}

			private object FindStaticResource(string key)
			{
				// Page resources are checked before application resources, so a page key shadows
				// an application key with the same name.
				if (root.Resources != null && root.Resources.TryGetValue(key, out object value))
					return value;
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
					return value;
				// This is reached only when neither dictionary has the key or both dictionaries
				// are null.
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
