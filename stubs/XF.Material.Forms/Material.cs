// Stand-in for the XF.Material NuGet package, which cannot be had here; written for this app
// (plain stand-in: there are no Material fonts, colours or renderers to register off a phone).
namespace XF.Material.Forms
{
    using Xamarin.Forms;

    public static class Material
    {
        /// <summary>App.cs calls it from the App constructor; nothing to set up here.</summary>
        public static void Init(Application app)
        {
        }
    }
}
