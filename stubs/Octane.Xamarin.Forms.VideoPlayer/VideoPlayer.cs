// Stand-in for the Octane.Xamarin.Forms.VideoPlayer NuGet package, which cannot be had here; written for this app
// (plain stand-in: a view that holds what it would play; nothing is decoded or played off a phone).
namespace Octane.Xamarin.Forms.VideoPlayer
{
    using global::Xamarin.Forms;

    /// <summary>Views/VideoPlayerPage.xaml: <c>&lt;octane:VideoPlayer Source="{Binding .}" /&gt;</c> with a path string.</summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer));

        /// <summary>The video's path or URL.</summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
