/*
 * Builds the list-item template for each selected photo: an 80×80 cell with the photo filling it
 * and a small close icon in its upper-right corner. Tapping the photo runs the list view context's
 * OpenGallery command with the item's FilePath. Tapping the icon runs DeletePhotoSelected with the
 * whole item.
 */
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class AttachmentsPage : ContentPage
    {
        private DataTemplate CreateSelectedPhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                var photo = new Image
                {
                    WidthRequest = 80,
                    HeightRequest = 80,
                    Aspect = Aspect.AspectFill
                };
                photo.SetBinding(Image.SourceProperty, new Binding("FilePath", converter: FindConverter("Base64Converter")));
                // With All flags the width of 1.5 is proportional, so on the 80-unit layout the
                // image is about 120 wide, anchored left; the frame below clips the overflow.
                AbsoluteLayout.SetLayoutBounds(photo, new Rectangle(0, 0, 1.5, 1));
                AbsoluteLayout.SetLayoutFlags(photo, AbsoluteLayoutFlags.All);

                var openGallery = new TapGestureRecognizer();
                // The cell's BindingContext is the photo item, so the command is read from the
                // list view's own BindingContext through the explicit source.
                openGallery.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenGallery", source: SelectedPhotosListView));
                openGallery.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("FilePath"));
                photo.GestureRecognizers.Add(openGallery);

                var closeIcon = new Image
                {
                    Source = "closeicon.png",
                    WidthRequest = 16,
                    HeightRequest = 16,
                    Aspect = Aspect.AspectFit
                };
                // Proportional position places the 16-unit icon at x = (80−16)×0.95 ≈ 60.8 and y =
                // (80−16)×0.1 = 6.4, near the top-right corner.
                AbsoluteLayout.SetLayoutBounds(closeIcon, new Rectangle(0.95, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(closeIcon, AbsoluteLayoutFlags.PositionProportional);

                var deletePhoto = new TapGestureRecognizer();
                deletePhoto.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeletePhotoSelected", source: SelectedPhotosListView));
                // "." passes the whole item rather than only FilePath as the gallery tap does.
                deletePhoto.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeIcon.GestureRecognizers.Add(deletePhoto);

                var layout = new AbsoluteLayout
                {
                    WidthRequest = 80,
                    HeightRequest = 80
                };
                layout.Children.Add(photo);
                layout.Children.Add(closeIcon);

                // Clipping trims the wider photo and the rounded corners, and the right margin
                // spaces neighbouring cells.
                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Margin = new Thickness(0, 0, 9, 0),
                    CornerRadius = 4f,
                    IsClippedToBounds = true,
                    Content = layout
                };

                return new ViewCell { View = frame };
            });
        }
    }
}
