// Stand-in for the Xam.Plugin.LatestVersion NuGet package, which cannot be had here; written for this app
// (plain stand-in for the app-store check: there is no store here, so the installed version is the latest
// one unless a test sets a newer store version through CrossLatestVersion.StoreVersion).
namespace Plugin.LatestVersion.Abstractions
{
    using System.Threading.Tasks;

    public interface ILatestVersion
    {
        string InstalledVersionNumber { get; }

        Task<bool> IsUsingLatestVersion();

        Task<string> GetLatestVersionNumber();

        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    using System;
    using System.Threading.Tasks;
    using Plugin.LatestVersion.Abstractions;

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreCheck();

        /// <summary>The version reported as installed.</summary>
        public static string InstalledVersion { get; set; } = "1.0.0";

        /// <summary>The version "in the store". Null (the default) means the installed one: no update.</summary>
        public static string StoreVersion { get; set; }

        /// <summary>How many times the app asked to open its store page.</summary>
        public static int StoreOpenedCount { get; set; }

        private sealed class StoreCheck : ILatestVersion
        {
            public string InstalledVersionNumber => InstalledVersion;

            public Task<string> GetLatestVersionNumber() => Task.FromResult(StoreVersion ?? InstalledVersion);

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
