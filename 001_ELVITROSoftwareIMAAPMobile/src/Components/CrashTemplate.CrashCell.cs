/*
 * Builds, in code, the list cell that shows one crash record: a rounded card holding a horizontal
 * row with an edit/delete action menu followed by the crash summary. LoadDataTemplate makes a
 * fresh ViewCell each time it runs and gives it its own name scope, so the names "menu" and
 * "crash" resolve inside that cell. Sizes, visibility flags, styles and converters come from
 * LookupResource, which checks root's resources before the application's. The edit and select taps
 * run commands on the view model bound to the element named "page". Delete, select and swipe or
 * pan gestures also call handlers on root.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashTemplate : ContentView, IConditionalView
    {
        /// <summary>
        /// The XAML-backed constructor; the cell built below does not depend on it and is created
        /// independently by LoadDataTemplate.
        /// </summary>
        public CrashTemplate()
        {
            InitializeComponent();
        }

        private sealed partial class CrashCellTemplate
        {
            /// <summary>
            /// Colors shared by every cell. Because they are static readonly, each hex string is
            /// parsed once per type rather than once per cell.
            /// </summary>
            private static readonly Color CardColor = Color.FromHex("#242538");
            private static readonly Color EditColor = Color.FromHex("#2063CC");
            private static readonly Color DeleteColor = Color.FromHex("#0C50BC");
            private static readonly Color CountTextColor = Color.FromHex("#FCFBFC");

            /// <summary>
            /// Looks the key up in root's resource dictionary first and falls back to the
            /// application-wide one, so a local entry overrides a global entry with the same key.
            /// It returns null when neither dictionary has the key. Callers below unbox the result
            /// to Thickness, double or bool, and unboxing null to a value type throws, so those
            /// keys must resolve. The reference-typed casts (converters, Style) pass null through
            /// instead.
            /// </summary>
            private object LookupResource(string key)
            {
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }

            /// <summary>
            /// Returns a new ViewCell on each call, with the whole tree built in code. Nothing is
            /// shared between cells except the static colors and the root event handlers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                // Gives the cell its own name scope. Without it, registering "menu" and "crash" in
                // many cells would clash in one shared scope, and names could not be looked up per
                // cell.
                NameScope.SetNameScope(cell, nameScope);

                // Found through root, not the cell. Bindings below use it as a source so that
                // commands resolve against the page's binding context instead of the row's item.
                var page = root.FindByName<object>("page");

                var card = new Frame
                {
                    CornerRadius = 6f,
                    BackgroundColor = CardColor,
                    Margin = new Thickness(0, 0, 0, 2),
                    Padding = new Thickness(0),
                    IsClippedToBounds = true
                };

                // The container lays the menu and the crash record side by side. Its margin comes
                // from a resource, so how much of the menu shows at rest is set there and not
                // here.
                var container = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal,
                    Margin = (Thickness)LookupResource(contextMenuMarginStatic)
                };

                // The menu width is read from a resource, while each action below asks for 86
                // wide. Two visible actions therefore need about 172 units unless the resource
                // says otherwise.
                var menu = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0),
                    WidthRequest = (double)LookupResource(contextMenuWidthStatic),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start
                };
                ((INameScope)nameScope).RegisterName("menu", menu);
                // Sets StyleId to the registered name only when none is set, so the element
                // carries the same identifier a XAML x:Name would give it.
                if (menu.StyleId == null)
                    menu.StyleId = "menu";

                // The crash record fills and expands horizontally, taking whatever width the menu
                // leaves.
                var crash = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(14),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
                ((INameScope)nameScope).RegisterName("crash", crash);
                if (crash.StyleId == null)
                    crash.StyleId = "crash";

                // Edit action
                var editAction = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    BackgroundColor = EditColor,
                    IsVisible = (bool)LookupResource(canEditStatic),
                    WidthRequest = 86,
                    HeightRequest = 80
                };
                // This binds the action's own context to the item's ReferenceNumber. The tap below
                // ignores it, because it rebinds its own context to the page.
                editAction.SetBinding(BindableObject.BindingContextProperty, new Binding("ReferenceNumber"));

                var editTap = new TapGestureRecognizer();
                // Rebinding the recognizer's context to the page's context makes "EditCommand"
                // resolve on the page view model, not on the crash item.
                editTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: page));
                editTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("EditCommand"));
                // The command parameter is the crash row's binding context, the whole item, so the
                // edit command receives the record rather than the reference number bound above.
                editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: crash));
                editAction.GestureRecognizers.Add(editTap);

                var editContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Margin = new Thickness(27, 22, 27, 17)
                };
                // A cached image is used for the edit icon, unlike the plain Image used for
                // delete. Both carry the "app-context-bg" style class and a background matching
                // their action color.
                var editIcon = new CachedImage
                {
                    BackgroundColor = EditColor,
                    StyleClass = new List<string> { "app-context-bg" },
                    Source = "edit.png",
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 18,
                    HeightRequest = 18
                };
                editContent.Children.Add(editIcon);
                var editLabel = new Label
                {
                    Text = "Edit",
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                editContent.Children.Add(editLabel);
                editAction.Children.Add(editContent);
                menu.Children.Add(editAction);

                // Delete action
                var deleteAction = new StackLayout
                {
                    Margin = new Thickness(0, 0, 1, 0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    BackgroundColor = DeleteColor,
                    IsVisible = (bool)LookupResource(canDeleteStatic),
                    WidthRequest = 86,
                    HeightRequest = 80
                };
                // "." binds the action to the row's item itself, so the tapped element's binding
                // context is the whole record when the delete handler runs.
                deleteAction.SetBinding(BindableObject.BindingContextProperty, new Binding("."));

                var deleteTap = new TapGestureRecognizer();
                // Delete goes through an event handler on root, not a command, so it takes no
                // command or parameter bindings.
                deleteTap.Tapped += root.DisplayDeleteAlert;
                deleteAction.GestureRecognizers.Add(deleteTap);

                var deleteContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Margin = new Thickness(0, 22, 0, 17)
                };
                var deleteIcon = new Image
                {
                    BackgroundColor = DeleteColor,
                    StyleClass = new List<string> { "app-context-bg" },
                    Source = "delete.png",
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 18,
                    HeightRequest = 18
                };
                deleteContent.Children.Add(deleteIcon);
                var deleteLabel = new Label
                {
                    Text = "Delete",
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                deleteContent.Children.Add(deleteLabel);
                deleteAction.Children.Add(deleteContent);
                menu.Children.Add(deleteAction);

                container.Children.Add(menu);

                // Crash record
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                    swipe.Swiped += root.SwipeGestureRecognizerSwiped;
                    crash.GestureRecognizers.Add(swipe);
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    var pan = new PanGestureRecognizer();
                    pan.PanUpdated += root.PanGestureRecognizerSwiped;
                    crash.GestureRecognizers.Add(pan);
                }

                // This tap both raises root's click handler and runs the page's SelectCommand with
                // the row's item as its parameter. Changing one path does not remove the other.
                var selectTap = new TapGestureRecognizer();
                selectTap.Tapped += root.OnCrashRecordClick;
                selectTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: page));
                selectTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectCommand"));
                selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: crash));
                crash.GestureRecognizers.Add(selectTap);

                var imageGrid = new Grid();
                imageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The outer frame is 49 by 49 with a corner radius of 24, which makes it
                // near-circular. Its 2-unit padding leaves a band of the severity-bound background
                // around the inner frame.
                var severityFrame = new Frame
                {
                    HasShadow = false,
                    HeightRequest = 49,
                    WidthRequest = 49,
                    CornerRadius = 24f,
                    IsClippedToBounds = true,
                    Margin = new Thickness(0),
                    Padding = new Thickness(2),
                    HorizontalOptions = LayoutOptions.Start
                };
                // The background color follows CrashSeverityId through a converter from resources,
                // so a change in severity repaints the ring on the live cell.
                severityFrame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("CrashSeverityId", converter: (IValueConverter)LookupResource("CrashSeverityIdToColorConverter")));

                // The inner frame has a negative padding of -2 and the card's background color, so
                // the 48 by 48 image is pulled outward inside the rounded clip.
                var imageFrame = new Frame
                {
                    IsClippedToBounds = true,
                    Margin = new Thickness(0),
                    CornerRadius = 24f,
                    BackgroundColor = CardColor,
                    Padding = new Thickness(-2)
                };

                var crashImage = new CachedImage
                {
                    Margin = new Thickness(0),
                    HeightRequest = 48,
                    WidthRequest = 48
                };
                // ImageUrl passes through the Base64ToImageConverter resource before it reaches
                // the cached image's Source.
                crashImage.SetBinding(CachedImage.SourceProperty,
                    new Binding("ImageUrl", converter: (IValueConverter)LookupResource("Base64ToImageConverter")));

                imageFrame.Content = crashImage;
                severityFrame.Content = imageFrame;
                imageGrid.Children.Add(severityFrame);
                crash.Children.Add(imageGrid);

                var details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(16, 0, 0, 0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };

                // Two Auto rows. Column 0 is Auto and holds the reference number, and column 1 is
                // Star and takes the remaining width for the date. The status icon spans both
                // columns in row 1.
                var headerGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    RowSpacing = 2,
                    ColumnSpacing = 0
                };
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var referenceLabel = new Label
                {
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = (Style)LookupResource("SF_BoldFont"),
                    TextColor = Color.FromHex("#EBEBEB"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // The reference number passes through NullReferenceNumberConverter, so what a
                // missing value looks like is decided by that converter.
                referenceLabel.SetBinding(Label.TextProperty,
                    new Binding("ReferenceNumber", converter: (IValueConverter)LookupResource("NullReferenceNumberConverter")));
                headerGrid.Children.Add(referenceLabel);

                var dateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.FromHex("#D9D9D9"),
                    FontSize = 11,
                    Margin = new Thickness(0),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(dateLabel, 1);
                // CrashDateTime binds with no converter or format, so its text is whatever the
                // value's string conversion produces.
                dateLabel.SetBinding(Label.TextProperty, new Binding("CrashDateTime"));
                headerGrid.Children.Add(dateLabel);

                var statusImage = new Image
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HeightRequest = 15,
                    WidthRequest = 71
                };
                Grid.SetRow(statusImage, 1);
                Grid.SetColumnSpan(statusImage, 2);
                // Status selects the icon through CrashRecordStatusToIconConverter. The fixed 71
                // by 15 request keeps the row height stable whatever icon comes back.
                statusImage.SetBinding(Image.SourceProperty,
                    new Binding("Status", converter: (IValueConverter)LookupResource("CrashRecordStatusToIconConverter")));
                headerGrid.Children.Add(statusImage);

                details.Children.Add(headerGrid);

                var counts = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 5, 0, 5),
                    Padding = new Thickness(0),
                    Spacing = 0
                };

                var casualties = new StackLayout { Orientation = StackOrientation.Horizontal };
                casualties.Children.Add(new Image
                {
                    Source = "casualty_icon.png",
                    VerticalOptions = LayoutOptions.Center
                });
                var casualtyCount = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    TextColor = CountTextColor,
                    VerticalOptions = LayoutOptions.End
                };
                // The number is bound raw here; the label next to it binds the same value again
                // through a converter to produce the accompanying text.
                casualtyCount.SetBinding(Label.TextProperty, new Binding("NumberOfCasualties"));
                casualties.Children.Add(casualtyCount);
                var casualtyText = new Label
                {
                    FontSize = 12,
                    TextColor = CountTextColor,
                    VerticalOptions = LayoutOptions.End
                };
                // Uses the same CountToTextConverter as the vehicle text. Only the converter
                // parameter differs, "0" here and "1" there.
                casualtyText.SetBinding(Label.TextProperty,
                    new Binding("NumberOfCasualties", converter: (IValueConverter)LookupResource("CountToTextConverter"), converterParameter: "0"));
                casualties.Children.Add(casualtyText);
                counts.Children.Add(casualties);

                // The left margin of 17 separates the vehicle group from the casualty group,
                // because the counts row itself has zero spacing.
                var vehicles = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(17, 0, 0, 0)
                };
                vehicles.Children.Add(new Image
                {
                    Source = "car_icon.png",
                    VerticalOptions = LayoutOptions.Center
                });
                var vehicleCount = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14,
                    TextColor = CountTextColor,
                    VerticalOptions = LayoutOptions.End
                };
                vehicleCount.SetBinding(Label.TextProperty, new Binding("NumberOfVehicles"));
                vehicles.Children.Add(vehicleCount);
                var vehicleText = new Label
                {
                    FontSize = 12,
                    TextColor = CountTextColor,
                    VerticalOptions = LayoutOptions.End
                };
                // This binding matches the casualty text except for its source property and its
                // converter parameter of "1".
                vehicleText.SetBinding(Label.TextProperty,
                    new Binding("NumberOfVehicles", converter: (IValueConverter)LookupResource("CountToTextConverter"), converterParameter: "1"));
                vehicles.Children.Add(vehicleText);
                counts.Children.Add(vehicles);

                details.Children.Add(counts);
                crash.Children.Add(details);
                // The crash record is added after the menu, so the menu comes first in the
                // horizontal container.
                container.Children.Add(crash);

                // The card clips to its bounds with a corner radius of 6, and its 2-unit bottom
                // margin puts a gap between consecutive cells.
                card.Content = container;
                cell.View = card;
                return cell;
            }
        }
    }
}
