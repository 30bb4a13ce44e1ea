/*
 * Builds the photo list's item template: each item becomes a ViewCell whose rounded 80-unit frame
 * clips a photo with a small close icon layered above it. The photo's source is the item's
 * FilePath, passed through a converter found by key. Tapping either image runs a command from the
 * list view's binding context.
 */
using System.Drawing;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class AttachmentsPage : ContentPage
    {
        public AttachmentsViewModel viewModel;

        private DataTemplate CreatePhotoTemplate()
        {
            return new DataTemplate(() =>
            {
                // Fully qualified names avoid clashing with System.Drawing's Image and Rectangle.
                var photo = new Xamarin.Forms.Image
                {
                    WidthRequest = 80,
                    HeightRequest = 80,
                    Aspect = Aspect.AspectFill
                };
                // With no converter found, the binding uses FilePath unconverted.
                photo.SetBinding(Xamarin.Forms.Image.SourceProperty, new Binding("FilePath", converter: FindConverter("Base64Converter")));
                // Width 1.5 with All flags makes the photo 120 units wide in an 80-unit layout;
                // the frame's clipping crops the overflow.
                AbsoluteLayout.SetLayoutBounds(photo, new Xamarin.Forms.Rectangle(0, 0, 1.5, 1));
                AbsoluteLayout.SetLayoutFlags(photo, AbsoluteLayoutFlags.All);

                var openTap = new TapGestureRecognizer();
                // Inside the cell the binding context is the item, so the command is read from
                // PhotosListView's context instead.
                openTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenGallery", source: PhotosListView));
                openTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("FilePath"));
                photo.GestureRecognizers.Add(openTap);

                var closeIcon = new Xamarin.Forms.Image
                {
                    Source = ImageSource.FromFile("closeicon.png"),
                    WidthRequest = 16,
                    HeightRequest = 16,
                    Aspect = Aspect.AspectFit
                };
                // Proportional position 0.95, 0.1 puts the icon near the top-right at its 16-unit
                // requested size.
                AbsoluteLayout.SetLayoutBounds(closeIcon, new Xamarin.Forms.Rectangle(0.95, 0.1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(closeIcon, AbsoluteLayoutFlags.PositionProportional);

                var deleteTap = new TapGestureRecognizer();
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DeletePhotoClicked", source: PhotosListView));
                // "." passes the whole item, while the gallery tap passes only FilePath.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                closeIcon.GestureRecognizers.Add(deleteTap);

                var layout = new AbsoluteLayout
                {
                    WidthRequest = 80,
                    HeightRequest = 80
                };
                layout.Children.Add(photo);
                // Added after the photo so it draws on top.
                layout.Children.Add(closeIcon);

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

        private IValueConverter FindConverter(string key)
        {
            // Page resources win; a non-converter value under the key returns null instead of
            // falling through to application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            return null;
        }
    }
}
