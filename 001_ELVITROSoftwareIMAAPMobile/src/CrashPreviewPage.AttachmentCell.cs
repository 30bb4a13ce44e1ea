/*
 * Builds, in code, the visual tree for one row of the page's attachment list. Each call to
 * LoadDataTemplate creates a fresh ViewCell holding a rounded card, with a delete menu at the left
 * and the attachment's thumbnail and file name beside it. Commands and the delete flag bind to the
 * page's view model through named page elements, while the thumbnail and label bind to the row's
 * own item. The swipe, pan and tap handlers are the page's methods, reached through root, so root
 * must be set before any cell is built. Styles come from FindResource, which checks the page's
 * resources before the application's.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class CrashPreviewPage : ContentPage
    {
        private sealed partial class AttachmentCellTemplate
        {
            /// <summary>
            /// Owning page; used for its event handlers, its named elements as binding sources, and
            /// its resource dictionary.
            /// </summary>
            internal CrashPreviewPage root;

            /// <summary>
            /// Returns a new, independent cell on every call, so no view is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();
                // Each cell gets its own name scope, so every row can register "menu" and
                // "attachments" without the names clashing across rows.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);

                var card = new Frame
                {
                    CornerRadius = 6f,
                    BackgroundColor = Color.FromRgb(36, 37, 56),
                    Margin = new Thickness(0, 0, 0, 2),
                    Padding = new Thickness(0),
                    IsClippedToBounds = true,
                    MinimumHeightRequest = 68
                };

                var content = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Orientation = StackOrientation.Horizontal
                };
                // Unboxing to Thickness throws if the key is found in neither dictionary, so this
                // resource must exist.
                content.Margin = (Thickness)FindResource(contextMenuMarginStatic);

                var menu = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0),
                    WidthRequest = 86,
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.Start
                };
                nameScope.RegisterName("menu", menu);
                menu.StyleId = "menu";

                var deleteButton = new StackLayout
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    Spacing = 0,
                    BackgroundColor = Color.FromRgb(12, 80, 188)
                };
                // The source is the page element named "page", not the row item, so the path reads
                // a flag from the page's view model and every row shows or hides Delete together.
                deleteButton.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("BindingContext.CanDeleteAttachmentRecord", source: root.FindByName("page")));

                var deleteTap = new TapGestureRecognizer();
                // One shared page handler serves every row; the sender is this row's deleteButton,
                // whose BindingContext is the row item.
                deleteTap.Tapped += root.DisplayAttachmentDeleteAlert;
                deleteButton.GestureRecognizers.Add(deleteTap);

                var deleteContent = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Spacing = 0,
                    Margin = new Thickness(26, 22, 26, 17)
                };

                var deleteIcon = new Image
                {
                    BackgroundColor = Color.FromRgb(12, 80, 188),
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

                deleteButton.Children.Add(deleteContent);
                menu.Children.Add(deleteButton);
                content.Children.Add(menu);

                var attachments = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(14),
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0
                };
                nameScope.RegisterName("attachments", attachments);
                attachments.StyleId = "attachments";

                // Swipe recognition is attached for iOS, while Android gets the pan recognizer
                // below, so each platform reports the reveal gesture through a different handler.
                var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
                swipe.Swiped += root.SwipeGestureRecognizerSwipedFromAttachmentList;
                var swipeOnPlatform = new OnPlatform<SwipeGestureRecognizer>();
                swipeOnPlatform.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = swipe });
                // The cast resolves the OnPlatform for the running platform and yields the iOS
                // entry there.
                attachments.GestureRecognizers.Add((SwipeGestureRecognizer)swipeOnPlatform);

                var pan = new PanGestureRecognizer();
                pan.PanUpdated += root.PanGestureRecognizerSwipedFromAttachmentList;
                var panOnPlatform = new OnPlatform<PanGestureRecognizer>();
                panOnPlatform.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = pan });
                attachments.GestureRecognizers.Add((PanGestureRecognizer)panOnPlatform);

                var openTap = new TapGestureRecognizer();
                // As with Delete, the command comes from the view model of the element named
                // "attachmentList", not from the row item.
                openTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenGallery", source: root.FindByName("attachmentList")));
                // The "." path passes the row's own item to OpenGallery, so the command knows
                // which attachment was tapped.
                openTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                attachments.GestureRecognizers.Add(openTap);

                var attachmentRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Center
                };

                // The 2-unit padding leaves a thin ring around the inner frame, and both frames
                // use a 24 corner radius to round the 51-unit thumbnail.
                var outerFrame = new Frame
                {
                    HasShadow = false,
                    CornerRadius = 24f,
                    Margin = new Thickness(0),
                    Padding = new Thickness(2),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true
                };

                var innerFrame = new Frame
                {
                    Margin = new Thickness(0),
                    CornerRadius = 24f,
                    BackgroundColor = Color.FromRgb(36, 37, 56),
                    Padding = new Thickness(-2),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    IsClippedToBounds = true
                };

                var thumbnail = new Image();
                // FilePath goes through the resource named Base64Converter before it becomes the
                // image source. If the lookup returns null, the binding gets no converter.
                thumbnail.SetBinding(Image.SourceProperty,
                    new Binding("FilePath", converter: (IValueConverter)FindResource("Base64Converter")));
                thumbnail.Margin = new Thickness(0, 0, 0, 0);
                thumbnail.WidthRequest = 51;
                thumbnail.Aspect = Aspect.AspectFill;
                thumbnail.VerticalOptions = LayoutOptions.Center;
                thumbnail.HeightRequest = 51;

                innerFrame.Content = thumbnail;
                outerFrame.Content = innerFrame;
                attachmentRow.Children.Add(outerFrame);

                var fileNameLabel = new Label();
                fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
                fileNameLabel.Margin = new Thickness(20, 10, 10, 10);
                fileNameLabel.TextColor = Color.FromRgb(235, 235, 235);
                fileNameLabel.FontSize = 15;
                fileNameLabel.FontFamily = (OnPlatform<string>)FindResource("SF_MediumFont");
                fileNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // The fixed width together with tail truncation shortens long file names to one
                // clipped line.
                fileNameLabel.WidthRequest = 200;
                attachmentRow.Children.Add(fileNameLabel);

                attachments.Children.Add(attachmentRow);
                content.Children.Add(attachments);
                card.Content = content;
                viewCell.View = card;
                return viewCell;
            }

            /// <summary>
            /// Looks up the page's own dictionary first, so a page key hides an application key of
            /// the same name. Returns null when neither holds the key or either dictionary is
            /// absent.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (root.Resources != null && root.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }
    }
}
