// Stand-in for the Rg.Plugins.Popup NuGet package, which cannot be had here; written for this app
// (plain stand-in: a popup is an ordinary ContentPage that PopupNavigation keeps on its own stack).
namespace Rg.Plugins.Popup.Pages
{
    using Rg.Plugins.Popup.Animations;
    using Xamarin.Forms;

    /// <summary>Base of the app's popups (Alert, DeclarationPage, CrashSearchPage, ...).</summary>
    public class PopupPage : ContentPage
    {
        /// <summary>Set in XAML as a property element; kept as data only (nothing is animated here).</summary>
        public ScaleAnimation Animation { get; set; }

        /// <summary>Kept as data; the host decides what a background tap does.</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        /// <summary>Back is not handled by the popup itself, so the platform closes it.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}
