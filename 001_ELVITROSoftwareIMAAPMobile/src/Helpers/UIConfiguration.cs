/*
 * Holds shared, settable configurations for alert and loading dialogs. Both are null until some
 * code assigns them.
 */
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ELVITRO.Software.IMAAPMobile.Helpers
{
    public static class UIConfiguration
    {
        public static MaterialAlertDialogConfiguration AlertConfig { get; set; }

        public static MaterialLoadingDialogConfiguration LoadingConfig { get; set; }
    }
}
