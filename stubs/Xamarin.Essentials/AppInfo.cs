// Device stand-in for this project: the installed app's version, read from the loaded app assembly.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        const string AppAssembly = "ELVITRO.Software.IMAAPMobile";

        public static string VersionString
        {
            get
            {
                var app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == AppAssembly);
                var text = app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? app?.GetName().Version?.ToString();
                text = text?.Split('+')[0];
                // Falls back to 1.0.0 here; Xamarin.Essentials reads the platform package's
                // version instead.
                return Version.TryParse(text, out _) ? text : "1.0.0";
            }
        }

        public static Version Version => Version.Parse(VersionString);
    }
}
