/*
 * Holds service and web address strings as plain settable properties, with no defaults or checks
 * of its own.
 */
namespace ELVITRO.Software.IMAAPMobile
{
    public class AppConfig
    {
        public string CommonApiUrl { get; set; }
        public string CrashApiUrl { get; set; }
        public string MobileRedirectUrl { get; set; }
        public string IDServerUrl { get; set; }
        public string CollisionSketchUrl { get; set; }
        public string ImaapWebApplicationUrl { get; set; }
    }
}
