// Stand-in for the SkiaSharp.Views.Forms NuGet package, which cannot be had here; written for this app
// (does the real work: each paint makes an SKSurface of the view's size through the real SkiaSharp package,
// raises PaintSurface on it and keeps the drawn image in LastSnapshot; touches come from the host through SendTouch).
namespace SkiaSharp.Views.Forms
{
    using System;
    using SkiaSharp;
    using Xamarin.Forms;

    /// <summary>Controls/VehicleDamageCIControl.xaml: <c>skia:SKCanvasView EnableTouchEvents Touch PaintSurface</c>.</summary>
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        /// <summary>Touch is raised only while this is on.</summary>
        public bool EnableTouchEvents { get; set; }

        /// <summary>The image drawn by the last paint, or null before the first one.</summary>
        public SKImage LastSnapshot { get; private set; }

        /// <summary>Paints now: a surface of Width x Height (at least 1x1), PaintSurface on it, then a snapshot.</summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(Width)), Math.Max(1, (int)Math.Ceiling(Height)));
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                var previous = LastSnapshot;
                LastSnapshot = surface.Snapshot();
                previous?.Dispose();
            }
        }

        /// <summary>
        /// For the host: a touch at <paramref name="location"/> (in the canvas's own pixels). Raises Touch when
        /// EnableTouchEvents is on; returns whether it was raised.
        /// </summary>
        public bool SendTouch(SKTouchAction actionType, SKPoint location)
        {
            if (!EnableTouchEvents || Touch == null)
                return false;
            Touch(this, new SKTouchEventArgs(actionType, location));
            return true;
        }

        /// <summary>As on a phone, the canvas paints again when it gets a (new) size.</summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
                InvalidateSurface();
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction actionType, SKPoint location)
        {
            ActionType = actionType;
            Location = location;
        }

        public SKTouchAction ActionType { get; }

        public SKPoint Location { get; }
    }
}
