// Stand-in for the Naxam.Mapbox.Forms NuGet package, which cannot be had here; written for this app
// (plain stand-in: coordinates, bounds, the map-functions contract and marker icons as plain data).
namespace Naxam.Mapbox
{
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>A position: <c>new LatLng(lat, lng)</c>, read as <c>.Lat</c>/<c>.Long</c> (the view models, the map's Center).</summary>
    public struct LatLng
    {
        public LatLng(double lat, double lng)
        {
            Lat = lat;
            Long = lng;
        }

        public double Lat { get; }

        public double Long { get; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Lat, Long);
    }

    /// <summary>The visible area: RouteRisksPlotViewModel uses <c>LatLngBounds?</c> with NorthEast/SouthWest.</summary>
    public struct LatLngBounds
    {
        public LatLngBounds(LatLng southWest, LatLng northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public LatLng SouthWest { get; }

        public LatLng NorthEast { get; }
    }

    /// <summary>What the map hands its view model through MapView.Functions (RouteRisksPlotViewModel.MapFunctions).</summary>
    public interface IMapFunctions
    {
        LatLngBounds GetVisibleBounds();
    }

    /// <summary>A marker's icon: made from an ImageSource (<c>IconImage = (IconImageSource)icon</c>, <c>IconImage = source</c>).</summary>
    public class IconImageSource
    {
        public IconImageSource(ImageSource source) => Source = source;

        public ImageSource Source { get; }

        public static implicit operator IconImageSource(ImageSource source) =>
            source == null ? null : new IconImageSource(source);

        public override string ToString() => Source is FileImageSource file ? file.File : Source?.ToString();
    }
}

namespace Naxam.Mapbox.Annotations
{
    /// <summary>Element type of the map's Annotations (the view models' <c>ObservableCollection&lt;Annotation&gt;</c>).</summary>
    public class Annotation
    {
    }

    /// <summary>A marker: CrashPrimaryViewModel, CrashPreviewViewModel, AddRouteRiskFeatureViewModel, RouteRisksPlotViewModel.</summary>
    public class SymbolAnnotation : Annotation
    {
        public LatLng Coordinates { get; set; }

        public IconImageSource IconImage { get; set; }

        public string Title { get; set; }
    }
}
