/*
 * Builds, in code, the list cell for one incident record: a rounded card holding a horizontal row
 * with an Edit/Delete menu on the left and the record's details grid on the right. Avatar,
 * reference, testbed, date, time, severity and status are all bound to the cell's item.
 * LoadDataTemplate assembles the whole tree, CreateMenuItemContent supplies the icon-and-caption
 * body of each menu button, and FindStaticResource resolves sizes, flags, fonts and converters by
 * walking up from this view to the application. Commands reach the page's view model through the
 * element named "page", while delete, swipe, pan and row taps also call handlers of this class.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentTemplate : ContentView, Interfaces.IConditionalView
    {
        /// <summary>
        /// InitializeComponent fills this view's name scope, so it has to run before
        /// LoadDataTemplate looks up "page" with FindByName.
        /// </summary>
        public IncidentTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a new cell tree on each call. Resource lookups happen once, while the tree is
        /// built, so later changes to those resources are not picked up by cells that already
        /// exist.
        /// </summary>
        private ViewCell LoadDataTemplate()
        {
            var cell = new ViewCell();
            // Each cell gets its own name scope, so "menu" and "crash" can be registered in every
            // row without clashing and can be found from that cell with FindByName.
            var nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);

            var card = new Frame
            {
                CornerRadius = 6f,
                BackgroundColor = Color.FromHex("#242538"),
                Margin = new Thickness(0, 0, 0, 2),
                Padding = new Thickness(0),
                IsClippedToBounds = true
            };

            // The row margin, the menu width and the two visibility flags are unboxed from
            // FindStaticResource. If a key resolves to nothing, the null unboxing throws
            // NullReferenceException.
            var row = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                Margin = (Thickness)FindStaticResource(contextMenuMarginStatic)
            };

            var menu = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0),
                WidthRequest = (double)FindStaticResource(contextMenuWidthStatic),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start,
                StyleId = "menu"
            };
            ((INameScope)nameScope).RegisterName("menu", menu);

            var crash = new Grid
            {
                Padding = new Thickness(16),
                Margin = new Thickness(0),
                ColumnSpacing = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                StyleId = "crash"
            };
            ((INameScope)nameScope).RegisterName("crash", crash);

            // Edit visibility is read from the canEditStatic key once per cell, not bound, so it
            // cannot change after the cell is built.
            var editButton = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#2063CC"),
                IsVisible = (bool)FindStaticResource(canEditStatic),
                WidthRequest = 86,
                HeightRequest = 80
            };
            // This sets the button's own context to the item's ReferenceNumber. The tap recognizer
            // below sets its context explicitly, so its command binding does not depend on this
            // value.
            editButton.SetBinding(BindableObject.BindingContextProperty, "ReferenceNumber");
            var editTap = new TapGestureRecognizer();
            // Binding the recognizer's context to the "page" element's BindingContext lets
            // "EditCommand" resolve on the page's view model rather than on the row item.
            editTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: FindByName("page")));
            editTap.SetBinding(TapGestureRecognizer.CommandProperty, "EditCommand");
            // The parameter is the crash grid's BindingContext, meaning the whole row item, not
            // just its reference number.
            editTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: crash));
            editButton.GestureRecognizers.Add(editTap);
            // With 27 on each side of an 86-wide button, 86 - 54 = 32 units remain for the icon
            // and caption.
            editButton.Children.Add(CreateMenuItemContent("edit.png", "Edit", Color.FromHex("#2063CC"), new Thickness(27, 22, 27, 17)));
            menu.Children.Add(editButton);

            // A right margin of 1 leaves a thin gap between the Delete button and the details
            // grid.
            var deleteButton = new StackLayout
            {
                Margin = new Thickness(0, 0, 1, 0),
                Padding = new Thickness(0),
                Spacing = 0,
                BackgroundColor = Color.FromHex("#0C50BC"),
                IsVisible = (bool)FindStaticResource(canDeleteStatic),
                WidthRequest = 86,
                HeightRequest = 80
            };
            deleteButton.SetBinding(BindableObject.BindingContextProperty, ".");
            var deleteTap = new TapGestureRecognizer();
            // Delete has no bound command; the tap goes only to DisplayDeleteAlert, whose sender
            // is this recognizer.
            deleteTap.Tapped += DisplayDeleteAlert;
            deleteButton.GestureRecognizers.Add(deleteTap);
            deleteButton.Children.Add(CreateMenuItemContent("delete.png", "Delete", Color.FromHex("#0C50BC"), new Thickness(0, 22, 0, 17)));
            menu.Children.Add(deleteButton);

            row.Children.Add(menu);

            // iOS gets a right swipe recognizer and Android a pan recognizer on the details grid.
            // Any other platform gets neither, so only taps work there.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                swipe.Swiped += SwipeGestureRecognizerSwiped;
                crash.GestureRecognizers.Add(swipe);
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                var pan = new PanGestureRecognizer();
                pan.PanUpdated += PanGestureRecognizerSwiped;
                crash.GestureRecognizers.Add(pan);
            }

            // This recognizer both raises OnCrashRecordClick and runs the page's
            // SelectIncidentCommand with the row item as its parameter.
            var selectTap = new TapGestureRecognizer();
            selectTap.Tapped += OnCrashRecordClick;
            selectTap.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: FindByName("page")));
            selectTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectIncidentCommand");
            selectTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("BindingContext", source: crash));
            crash.GestureRecognizers.Add(selectTap);

            // Row 0 sizes to the avatar and text, and row 1 takes the remaining height. Column 0
            // is fixed at 49, matching the avatar frame's 49x49 request.
            crash.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            crash.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            crash.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(49) });
            crash.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var avatarFrame = new Frame
            {
                HasShadow = false,
                HeightRequest = 49,
                WidthRequest = 49,
                CornerRadius = 24f,
                IsClippedToBounds = true,
                Margin = new Thickness(0),
                Padding = new Thickness(2)
            };
            // The outer frame's background takes the severity color, and its 2-unit padding leaves
            // that color visible as a ring around the inner frame.
            avatarFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("CrashSeverityId", converter: (IValueConverter)FindStaticResource("CrashSeverityIdToColorConverter")));

            // The inner frame's -2 padding offsets the outer padding, so the 48x48 image can reach
            // the inner frame's rounded edges.
            var avatarInner = new Frame
            {
                IsClippedToBounds = true,
                Margin = new Thickness(0),
                CornerRadius = 24f,
                Padding = new Thickness(-2),
                BackgroundColor = Color.FromHex("#242538")
            };

            var avatarImage = new CachedImage
            {
                Margin = new Thickness(0),
                HeightRequest = 48,
                WidthRequest = 48
            };
            // ImageUrl goes through Base64ToImageConverter before it reaches the image source.
            avatarImage.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl", converter: (IValueConverter)FindStaticResource("Base64ToImageConverter")));

            avatarInner.Content = avatarImage;
            avatarFrame.Content = avatarInner;
            crash.Children.Add(avatarFrame);

            var details = new StackLayout { Spacing = 5 };
            Grid.SetColumn(details, 1);

            var referenceLabel = new Label
            {
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)FindStaticResource("SF_BoldFont"),
                TextColor = Color.FromHex("#EBEBEB"),
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            // NullReferenceNumberConverter decides what text is shown for the item's
            // ReferenceNumber, including when it is missing.
            referenceLabel.SetBinding(Label.TextProperty, new Binding("ReferenceNumber", converter: (IValueConverter)FindStaticResource("NullReferenceNumberConverter")));
            details.Children.Add(referenceLabel);

            var testbedLabel = new Label
            {
                TextColor = Color.FromHex("#D9D9D9"),
                FontSize = 11,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            testbedLabel.SetBinding(Label.TextProperty, "Testbed");
            details.Children.Add(testbedLabel);

            crash.Children.Add(details);

            var dateTime = new StackLayout();
            Grid.SetColumn(dateTime, 2);
            // A headless layout gets no native renderer of its own, so this date/time stack cannot
            // carry a background or gestures.
            CompressedLayout.SetIsHeadless(dateTime, true);

            var dateLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex("#D9D9D9"),
                FontSize = 11,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            dateLabel.SetBinding(Label.TextProperty, "CrashDate");
            dateTime.Children.Add(dateLabel);

            var timeLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex("#D9D9D9"),
                FontSize = 11,
                Margin = new Thickness(0),
                LineBreakMode = LineBreakMode.MiddleTruncation
            };
            timeLabel.SetBinding(Label.TextProperty, "CrashTime");
            dateTime.Children.Add(timeLabel);

            crash.Children.Add(dateTime);

            var status = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8
            };
            // The status strip sits in row 1, starting at column 1 and spanning two columns, below
            // the reference and testbed text.
            Grid.SetColumnSpan(status, 2);
            Grid.SetRow(status, 1);
            Grid.SetColumn(status, 1);

            var severityLabel = new Label { FontSize = 12 };
            severityLabel.SetBinding(Label.TextProperty, "Severity");
            status.Children.Add(severityLabel);

            var statusFrame = new Frame
            {
                HasShadow = true,
                CornerRadius = 6f,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(6, 3),
                MinimumWidthRequest = 30
            };
            // The same converter feeds the frame's color and visibility and the label's text from
            // the whole item. Between these calls only the requested target type changes, so it
            // must return a value that fits each target.
            statusFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("CrashRecordStatusConverter")));
            statusFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("CrashRecordStatusConverter")));

            var statusLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("CrashRecordStatusConverter")));

            statusFrame.Content = statusLabel;
            status.Children.Add(statusFrame);
            crash.Children.Add(status);

            row.Children.Add(crash);
            card.Content = row;
            cell.View = card;
            return cell;
        }

        /// <summary>
        /// Creates the centered icon-above-caption stack used inside both menu buttons. Callers
        /// pass the button's color and their own margin to position the content.
        /// </summary>
        private static StackLayout CreateMenuItemContent(string icon, string text, Color background, Thickness margin)
        {
            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = margin
            };

            // The icon's background matches the button color passed in, so the 18x18 image blends
            // into the button.
            content.Children.Add(new CachedImage
            {
                BackgroundColor = background,
                StyleClass = new List<string> { "app-context-bg" },
                Source = ImageSource.FromFile(icon),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 18,
                HeightRequest = 18
            });

            content.Children.Add(new Label
            {
                Text = text,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 11,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10, 0, 0)
            });

            return content;
        }

        /// <summary>
        /// Finds a resource by key, preferring the nearest source. The lookup starts at this view
        /// and walks up through its parents, then falls back to the application's resources.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Only VisualElement ancestors are checked, and the first match wins, so a key defined
            // closer to this view shadows the same key higher up.
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
            }

            // This fallback is only reached when no ancestor has the key, for example while the
            // view is not yet attached to a parent.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
            {
                return appValue;
            }

            // Returns null when nothing matches. Reference-type casts by callers then yield null,
            // while value-type casts throw.
            return null;
        }
    }
}
