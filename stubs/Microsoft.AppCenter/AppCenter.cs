// Stand-in for the Microsoft.AppCenter (+ .Analytics, .Crashes) NuGet packages, which cannot be had here;
// written for this app (plain stand-in: no analytics or crash reports are sent from here).
namespace Microsoft.AppCenter
{
    using System;

    public static class AppCenter
    {
        /// <summary>App.cs: <c>AppCenter.Start(secrets, typeof(Analytics), typeof(Crashes))</c>. Does nothing.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>Passed to AppCenter.Start as a service type only.</summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>Passed to AppCenter.Start as a service type only.</summary>
    public static class Crashes
    {
    }
}
