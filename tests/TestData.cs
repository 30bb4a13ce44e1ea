using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Gives each test its own data folder: the app keeps its store under LocalApplicationData,
    /// which follows XDG_DATA_HOME here.
    /// </summary>
    public static class TestData
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "imaap-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            // The app opens its store once per process; a new folder needs a new store.
            typeof(App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Store.ClearStoreSessionVariables();
            Store.Components.Clear();
            Store.StringConstants = null;
            Store.Config = new AppConfig();
            return folder;
        }
    }
}
