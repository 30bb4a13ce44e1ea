/*
 * Shows a page whose XAML bindings read the video path string given to its constructor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPlayerPage : ContentPage
    {
        public VideoPlayerPage(String VideoPath)
        {
            // The bare string is the binding context, so bindings use it directly.
            this.BindingContext = VideoPath;
            InitializeComponent();
        }
    }
}
