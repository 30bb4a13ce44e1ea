/*
 * Builds the cell template for the list of selected videos, where each item becomes an 80-by-80
 * rounded tile showing a fixed video thumbnail with a small close icon over it. Tapping the
 * thumbnail runs the ViewVideo command with the item's FilePath. Tapping the icon runs
 * DeleteVideoSelected with the item itself.
 */
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class AttachmentsPage : ContentPage
    {
        private DataTemplate CreateSelectedVideoTemplate()
        {
            // The factory runs once per cell, so each cell gets its own views and recognizers.
            return new DataTemplate(() =>
            {
                var thumbnailTap = new TapGestureRecognizer();
                // The source is VideoListView, so the path resolves on the list's BindingContext
                // rather than on the item, which is each cell's context.
                thumbnailTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ViewVideo", source: VideoListView));
                thumbnailTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(Attachment.FilePath)));

                // Every item shows the same bundled image, not a frame taken from its video.
                var thumbnail = new Image
                {
                    Aspect = Aspect.Fill,
                    WidthRequest = 80d,
                    HeightRequest = 80d,
                    Source = ImageSource.FromFile("video_thumbnail.png")
                };
                thumbnail.GestureRecognizers.Add(thumbnailTap);

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteVideoSelected", source: VideoListView));
                // The "." binding passes the whole item, so the command knows which entry to
                // remove.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var closeIcon = new Image
                {
                    Source = ImageSource.FromFile("closeicon.png"),
                    WidthRequest = 16d,
                    HeightRequest = 16d,
                    Aspect = Aspect.AspectFit
                };
                // With proportional position, x = (80 - 16) * 0.95 = 60.8 and y = 64 * 0.1 = 6.4,
                // which puts the icon near the top-right corner.
                AbsoluteLayout.SetLayoutBounds(closeIcon, new Rectangle(0.95, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(closeIcon, AbsoluteLayoutFlags.PositionProportional);
                closeIcon.GestureRecognizers.Add(deleteTap);

                var layout = new AbsoluteLayout
                {
                    WidthRequest = 80d,
                    HeightRequest = 80d
                };
                layout.Children.Add(thumbnail);
                // The icon is added after the thumbnail, so it draws on top and gets the taps
                // where the two overlap.
                layout.Children.Add(closeIcon);

                // The 4-point corner radius only rounds the thumbnail because IsClippedToBounds
                // clips the content to the frame, and the right margin of 9 spaces the tiles
                // apart.
                var frame = new Frame
                {
                    Padding = new Thickness(0d),
                    HeightRequest = 80d,
                    WidthRequest = 80d,
                    Margin = new Thickness(0d, 0d, 9d, 0d),
                    CornerRadius = 4f,
                    IsClippedToBounds = true,
                    Content = layout
                };

                return new ViewCell { View = frame };
            });
        }
    }
}
