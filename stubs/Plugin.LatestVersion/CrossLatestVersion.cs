// Stand-in for the Xam.Plugin.LatestVersion NuGet package, which cannot be had here; written for this app
// (plain stand-in for the app-store check: there is no store here, so the installed version is the latest
// one unless a test sets a newer store version through CrossLatestVersion.StoreVersion).
namespace Plugin.LatestVersion.Abstractions
{
    using System.Threading.Tasks;

    /// <summary>ViewModels/DashboardViewModel.RequestForAppUpdate: IsUsingLatestVersion, then OpenAppInStore.</summary>
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();

        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using Plugin.LatestVersion.Abstractions;

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreCheck();

        /// <summary>
        /// The version reported as installed: when not set, the loaded app assembly's version (as the device
        /// stand-in's AppInfo gives it), else "1.0.0".
        /// </summary>
        public static string InstalledVersion
        {
            get => installedVersion ?? AppAssemblyVersion() ?? "1.0.0";
            set => installedVersion = value;
        }

        private static string installedVersion;

        /// <summary>The version "in the store". Null (the default) means the installed one: no update.</summary>
        public static string StoreVersion { get; set; }

        /// <summary>How many times the app asked to open its store page.</summary>
        public static int StoreOpenedCount { get; set; }

        private static string AppAssemblyVersion()
        {
            var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "ELVITRO.Software.IMAAPMobile");
            var text = (app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? app?.GetName().Version?.ToString())?.Split('+')[0];
            return Version.TryParse(text, out _) ? text : null;
        }

        private sealed class StoreCheck : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion()
            {
                var latest = StoreVersion ?? InstalledVersion;
                var upToDate = Version.TryParse(latest, out var l) && Version.TryParse(InstalledVersion, out var i)
                    ? i >= l
                    : string.Equals(latest, InstalledVersion, StringComparison.OrdinalIgnoreCase);
                return Task.FromResult(upToDate);
            }

            public Task OpenAppInStore()
            {
                StoreOpenedCount++;
                return Task.CompletedTask;
            }
        }
    }
}
