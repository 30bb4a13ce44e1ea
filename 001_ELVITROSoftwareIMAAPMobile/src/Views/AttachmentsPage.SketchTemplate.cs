/*
 * Builds the list-item template for sketch attachments: each item is an 80x80 rounded, clipped
 * frame holding a thumbnail and a close icon. The thumbnail's image comes from the attachment's
 * file path through a Base64Converter resource, and tapping it runs the list's OpenGallery
 * command. Tapping the icon runs DeleteSketchDrawn with the whole item. Both commands are read
 * from the binding context of SketchListView, not from the item.
 */
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    /// <summary>
    /// Define the <see cref="AttachmentsPage" />
    /// </summary>
    public partial class AttachmentsPage : ContentPage
    {
        /// <summary>
        /// Builds the item template that shows each sketch as a thumbnail with a delete icon.
        /// </summary>
        private DataTemplate CreateSketchItemTemplate()
        {
            // The factory runs once per realized cell, so every item gets its own views and
            // gesture recognizers.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Margin = new Thickness(0, 0, 9, 0),
                    CornerRadius = 4f,
                    IsClippedToBounds = true
                };

                var layout = new AbsoluteLayout
                {
                    WidthRequest = 80,
                    HeightRequest = 80
                };

                object converter;
                // A converter defined on the page takes precedence; otherwise the application-wide
                // resource is used.
                if (!Resources.TryGetValue("Base64Converter", out converter))
                {
                    converter = Application.Current.Resources["Base64Converter"];
                }

                var thumbnail = new Image
                {
                    Aspect = Aspect.Fill,
                    WidthRequest = 80,
                    HeightRequest = 80
                };
                // The cast throws InvalidCastException if the resolved resource is not an
                // IValueConverter.
                thumbnail.SetBinding(Image.SourceProperty, new Binding(nameof(Attachment.FilePath), converter: (IValueConverter)converter));
                // With All flags, width 1.5 is proportional: 1.5 x 80 = 120 wide in an 80-wide
                // layout, and the frame's IsClippedToBounds hides the overflow.
                AbsoluteLayout.SetLayoutBounds(thumbnail, new Rectangle(0, 0, 1.5, 1));
                AbsoluteLayout.SetLayoutFlags(thumbnail, AbsoluteLayoutFlags.All);

                var openTap = new TapGestureRecognizer();
                // The cell's own context is the Attachment, so the command is taken from the
                // list's context while the parameter stays the item's FilePath.
                openTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenGallery", source: SketchListView));
                openTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(Attachment.FilePath)));
                thumbnail.GestureRecognizers.Add(openTap);
                layout.Children.Add(thumbnail);

                var closeIcon = new Image
                {
                    Source = "closeicon.png",
                    WidthRequest = 16,
                    HeightRequest = 16,
                    Aspect = Aspect.AspectFit
                };
                // Proportional position is x = 0.95 x (80 - 16) = 60.8 and y = 0.1 x 64 = 6.4,
                // which puts the icon near the top-right corner.
                AbsoluteLayout.SetLayoutBounds(closeIcon, new Rectangle(0.95, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(closeIcon, AbsoluteLayoutFlags.PositionProportional);

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteSketchDrawn", source: SketchListView));
                // "." passes the entire Attachment, unlike the open tap, which passes only its
                // path.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeIcon.GestureRecognizers.Add(deleteTap);
                layout.Children.Add(closeIcon);

                frame.Content = layout;

                return new ViewCell { View = frame };
            });
        }
    }
}
