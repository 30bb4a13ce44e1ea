/*
 * Builds the incident preview page and gives its attachment list an item template built in code.
 * Each attachment appears as a 75 by 75 image made from the item's FilePath through
 * Base64Converter. Tapping the image runs the OpenGallery command from the list's binding context,
 * with the tapped item as the parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using IdentityModel.Client;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarain.Form.ComplexViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentPreviewPage : ContentPage
    {
        public IncidentPreviewPage()
        {
            InitializeComponent();

            // The only use of source is inside nameof, which the compiler turns into the text
            // OpenGallery, so its value is never read here.
            var source = this.BindingContext as TempIncidentReport;
            attachmentList.ItemTemplate = new DataTemplate(() =>
            {
                var label = new Label
                {
                    Text = "Incident Location",
                    Opacity = 1,
                    TextColor = Color.Black
                };
                return new Frame
                {
                    Padding = new Thickness(24),
                    HasShadow = true,
                    CornerRadius = 5,
                    BorderColor = Color.Black,
                    BackgroundColor = Color.White,
                    Content = label
                };
            });
            attachmentList.ItemTemplate = new DataTemplate(() =>
            {

                // The image source is bound to each item's FilePath and passed through
                // Base64Converter; AspectFill fills the square and crops whatever overflows.
                var imageView = new Image()
                {
                    Source = new Binding
                    {
                        Converter = (IValueConverter)new Base64Converter(),
                        Path = "FilePath"
                    },
                    BackgroundColor = Color.Beige,
                    Margin = new Thickness(8,0,0,0),
                    Aspect = Aspect.AspectFill,
                    HeightRequest=75,
                    WidthRequest=75
                };
                imageView.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command=new Binding($"BindingContext.{nameof(source.OpenGallery)}",source:attachmentList)
                    ,CommandParameter=new Binding("."),
                }) ;
                return new Grid()
                {
                    Padding=new Thickness(0,30,0,0),
                    Children =
                    {
                        imageView
                    }
                };
            });

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

    }
}
