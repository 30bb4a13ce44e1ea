// Stand-in for the XF.Material NuGet package, which cannot be had here; written for this app
// (plain stand-in: a snackbar is recorded in MaterialDialog.Snackbars for the host to print, and returns at once).
namespace XF.Material.Forms.UI.Dialogs
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using XF.Material.Forms.UI.Dialogs.Configurations;

    public class MaterialDialog
    {
        public static MaterialDialog Instance { get; } = new MaterialDialog();

        /// <summary>Every snackbar message shown, oldest first. Lock on the list to read or clear it across threads.</summary>
        public static List<string> Snackbars { get; } = new List<string>();

        /// <summary>Dashboard.xaml.cs, LoginPage.xaml.cs: <c>SnackbarAsync(message, 2750)</c>.</summary>
        public Task SnackbarAsync(string message, int msDuration = 3000, MaterialSnackbarConfiguration configuration = null)
        {
            Record(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// UIThreadService.ShowSnackbar: a snackbar with an action button. Nobody taps the action here,
        /// so the result is false (the result the package gives when the snackbar times out).
        /// </summary>
        public Task<bool> SnackbarAsync(string message, string actionButtonText, int msDuration = 3000, MaterialSnackbarConfiguration configuration = null)
        {
            Record(message);
            return Task.FromResult(false);
        }

        private static void Record(string message)
        {
            lock (Snackbars)
                Snackbars.Add(message);
        }
    }
}

namespace XF.Material.Forms.UI.Dialogs.Configurations
{
    using Xamarin.Forms;

    /// <summary>UIThreadService.ShowSnackbar sets TintColor.</summary>
    public class MaterialSnackbarConfiguration
    {
        public Color TintColor { get; set; }
    }

    /// <summary>Named only as a property type in Helpers/UIConfiguration.cs.</summary>
    public class MaterialAlertDialogConfiguration
    {
    }

    /// <summary>Named only as a property type in Helpers/UIConfiguration.cs.</summary>
    public class MaterialLoadingDialogConfiguration
    {
    }
}
