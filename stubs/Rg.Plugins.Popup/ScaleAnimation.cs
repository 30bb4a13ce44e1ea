// Stand-in for the Rg.Plugins.Popup NuGet package, which cannot be had here; written for this app
// (plain stand-in: the animation settings the XAML sets, kept as data; nothing is animated).
namespace Rg.Plugins.Popup.Animations
{
    using Xamarin.Forms;

    /// <summary>Where a popup enters from or leaves to.</summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>The value of <c>PopupPage.Animation</c> in CrashSearchPage, IncidentLocationPopup, SearchRouteRiskFeature.</summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}
