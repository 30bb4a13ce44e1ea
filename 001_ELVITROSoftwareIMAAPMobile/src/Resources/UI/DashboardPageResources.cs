/*
 * Exposes four dashboard strings as static read-only properties, where each getter reads the
 * matching ImaapMobile member on every access instead of storing a copy, so callers always get
 * that member's current value.
 */
namespace ELVITRO.Software.IMAAPMobile.Resources.UI
{
    public static class DashboardPageResources
    {
        public static string TitleNotifications
        {
            get => ImaapMobile.TitleDashboardNotification;

        }
        public static string TitleNewMessage
        {

            get => ImaapMobile.TitleNewMessage;

        }
        public static string TitleRecordNumber
        {

            get => ImaapMobile.TitleRecordNumber;

        }
        public static string UnsyncMessage
        {

            get => ImaapMobile.UnsyncMessage;

        }

    }
}
