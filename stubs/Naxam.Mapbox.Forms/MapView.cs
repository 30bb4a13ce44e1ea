// Stand-in for the Naxam.Mapbox.Forms NuGet package, which cannot be had here; written for this app
// (plain stand-in: no tiles are drawn; the view holds camera, visible bounds and annotations as data, and the host
// raises a map tap, a marker tap or a camera move through TapMap, TapMarker and MoveCamera).
namespace Naxam.Controls.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Naxam.Mapbox;
    using Naxam.Mapbox.Annotations;
    using Xamarin.Forms;

    /// <summary>
    /// The map of AddRouteRiskFeaturePage.xaml, Views/RouteRiskMapViewPage.xaml, Views/RouteRiskPreviewPage.xaml and
    /// the code-built CrashPrimaryPage.2. It is its own IMapFunctions, handed to the view model through Functions.
    /// </summary>
    public class MapView : View, IMapFunctions
    {
        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create(nameof(Center), typeof(LatLng), typeof(MapView), default(LatLng), BindingMode.TwoWay);

        public static readonly BindableProperty ZoomLevelProperty =
            BindableProperty.Create(nameof(ZoomLevel), typeof(double), typeof(MapView), 10.0, BindingMode.TwoWay);

        public static readonly BindableProperty AnnotationsProperty =
            BindableProperty.Create(nameof(Annotations), typeof(IEnumerable<Annotation>), typeof(MapView));

        public static readonly BindableProperty ShowUserLocationProperty =
            BindableProperty.Create(nameof(ShowUserLocation), typeof(bool), typeof(MapView), false);

        public static readonly BindableProperty InfoWindowTemplateProperty =
            BindableProperty.Create(nameof(InfoWindowTemplate), typeof(DataTemplate), typeof(MapView));

        /// <summary>The map pushes itself into the view model (RouteRiskMapViewPage: <c>Functions="{Binding MapFunctions}"</c>).</summary>
        public static readonly BindableProperty FunctionsProperty =
            BindableProperty.Create(nameof(Functions), typeof(IMapFunctions), typeof(MapView), null, BindingMode.OneWayToSource);

        /// <summary>Executed with a <c>ValueTuple&lt;LatLng, Point&gt;</c> (the tapped position and screen point).</summary>
        public static readonly BindableProperty DidTapOnMapCommandProperty =
            BindableProperty.Create(nameof(DidTapOnMapCommand), typeof(ICommand), typeof(MapView));

        /// <summary>Executed with the tapped marker's id as a string.</summary>
        public static readonly BindableProperty DidTapOnMarkerCommandProperty =
            BindableProperty.Create(nameof(DidTapOnMarkerCommand), typeof(ICommand), typeof(MapView));

        /// <summary>Executed with no parameter after the camera has moved.</summary>
        public static readonly BindableProperty CameraMovedCommandProperty =
            BindableProperty.Create(nameof(CameraMovedCommand), typeof(ICommand), typeof(MapView));

        public MapView()
        {
            Functions = this;
        }

        public LatLng Center
        {
            get => (LatLng)GetValue(CenterProperty);
            set => SetValue(CenterProperty, value);
        }

        public double ZoomLevel
        {
            get => (double)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

        public IEnumerable<Annotation> Annotations
        {
            get => (IEnumerable<Annotation>)GetValue(AnnotationsProperty);
            set => SetValue(AnnotationsProperty, value);
        }

        public bool ShowUserLocation
        {
            get => (bool)GetValue(ShowUserLocationProperty);
            set => SetValue(ShowUserLocationProperty, value);
        }

        public DataTemplate InfoWindowTemplate
        {
            get => (DataTemplate)GetValue(InfoWindowTemplateProperty);
            set => SetValue(InfoWindowTemplateProperty, value);
        }

        public IMapFunctions Functions
        {
            get => (IMapFunctions)GetValue(FunctionsProperty);
            set => SetValue(FunctionsProperty, value);
        }

        public ICommand DidTapOnMapCommand
        {
            get => (ICommand)GetValue(DidTapOnMapCommandProperty);
            set => SetValue(DidTapOnMapCommandProperty, value);
        }

        public ICommand DidTapOnMarkerCommand
        {
            get => (ICommand)GetValue(DidTapOnMarkerCommandProperty);
            set => SetValue(DidTapOnMarkerCommandProperty, value);
        }

        public ICommand CameraMovedCommand
        {
            get => (ICommand)GetValue(CameraMovedCommandProperty);
            set => SetValue(CameraMovedCommandProperty, value);
        }

        /// <summary>
        /// The area on screen. The host may set it; when unset it is worked out from Center and ZoomLevel
        /// (256 pixels per 360 degrees at zoom 0, over the view's size, or 256x256 before layout).
        /// </summary>
        public LatLngBounds? VisibleBounds { get; set; }

        public LatLngBounds GetVisibleBounds()
        {
            if (VisibleBounds.HasValue)
                return VisibleBounds.Value;
            var degreesPerPixel = 360.0 / (256.0 * Math.Pow(2, ZoomLevel));
            var halfLng = (Width > 0 ? Width : 256) / 2 * degreesPerPixel;
            var halfLat = (Height > 0 ? Height : 256) / 2 * degreesPerPixel;
            var c = Center;
            return new LatLngBounds(new LatLng(c.Lat - halfLat, c.Long - halfLng), new LatLng(c.Lat + halfLat, c.Long + halfLng));
        }

        /// <summary>For the host: a tap on the map at <paramref name="position"/> (screen point <paramref name="screenPoint"/>).</summary>
        public void TapMap(LatLng position, Point screenPoint = default) =>
            Execute(DidTapOnMapCommand, (position, screenPoint));

        /// <summary>For the host: a tap on the marker with this id.</summary>
        public void TapMarker(string markerId) => Execute(DidTapOnMarkerCommand, markerId);

        /// <summary>
        /// For the host: the user moved the camera. Center, ZoomLevel and VisibleBounds (null: worked out) change,
        /// Center and ZoomLevel flow back to the view model, then CameraMovedCommand runs.
        /// </summary>
        public void MoveCamera(LatLng center, double? zoomLevel = null, LatLngBounds? visibleBounds = null)
        {
            VisibleBounds = visibleBounds;
            Center = center;
            if (zoomLevel.HasValue)
                ZoomLevel = zoomLevel.Value;
            Execute(CameraMovedCommand, null);
        }

        private static void Execute(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }
    }

    /// <summary>A map style; only named as a result type in Services/IMapBoxService.cs.</summary>
    public class MapStyle
    {
    }
}
