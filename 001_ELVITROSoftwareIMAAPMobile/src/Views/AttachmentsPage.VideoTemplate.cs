/*
 * Builds the item cell for the videos list on the attachments page, with two taps per cell. The
 * thumbnail tap sends the item's FilePath to the ViewVideo command, and the close icon sends the
 * whole item to DeleteVideoClicked. Both commands are read from VideosListView's binding context,
 * not from the item's.
 */
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class AttachmentsPage : ContentPage
    {
        // Item template of the videos list: a thumbnail that opens the video and a close icon that deletes it.
        private DataTemplate CreateVideoItemTemplate()
        {
            // The factory runs once per created cell, so each cell gets its own recognizers and
            // views.
            return new DataTemplate(() =>
            {
                var viewVideoTap = new TapGestureRecognizer();
                // The cell's BindingContext is the video item, so the page-level command is
                // reached through the list's BindingContext instead.
                viewVideoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ViewVideo", source: VideosListView));
                viewVideoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("FilePath"));

                var thumbnail = new Image
                {
                    Aspect = Aspect.Fill,
                    WidthRequest = 80,
                    HeightRequest = 80,
                    Source = "video_thumbnail.png"
                };
                thumbnail.GestureRecognizers.Add(viewVideoTap);

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeleteVideoClicked", source: VideosListView));
                // "." passes the item itself, so the delete command receives the whole entry
                // rather than only its path.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var deleteIcon = new Image
                {
                    Source = "closeicon.png",
                    WidthRequest = 16,
                    HeightRequest = 16,
                    Aspect = Aspect.AspectFit
                };
                // With proportional position and a 16x16 icon in an 80x80 layout, x = 0.95*(80-16)
                // = 60.8 and y = 0.1*(80-16) = 6.4, near the top-right corner.
                AbsoluteLayout.SetLayoutBounds(deleteIcon, new Rectangle(0.95, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(deleteIcon, AbsoluteLayoutFlags.PositionProportional);
                deleteIcon.GestureRecognizers.Add(deleteTap);

                var layout = new AbsoluteLayout
                {
                    WidthRequest = 80,
                    HeightRequest = 80
                };
                layout.Children.Add(thumbnail);
                // Added after the thumbnail so it draws on top and receives its own taps.
                layout.Children.Add(deleteIcon);

                // Zero padding with clipping lets the 4-unit corner radius round the thumbnail's
                // edges.
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Margin = new Thickness(0, 0, 9, 0),
                    CornerRadius = 4,
                    IsClippedToBounds = true,
                    Content = layout
                };

                return new ViewCell { View = frame };
            });
        }
    }
}
