// Stand-in for the Xamarin.FFImageLoading.Forms NuGet package, which cannot be had here; written for this app
// (plain stand-in: an ordinary Image; there is no image cache or downloader off a phone).
namespace FFImageLoading.Forms
{
    using Xamarin.Forms;

    /// <summary>
    /// Used with Image's own members only (Source/SourceProperty, sizes, Margin, BackgroundColor, StyleClass,
    /// layout options): Components/RouteRisks.xaml, the cell templates in Components/CrashTemplate.2 and IncidentTemplate.3.
    /// </summary>
    public class CachedImage : Image
    {
    }
}
