/*
 * A Xamarin.Forms panel that is shown only when the store's component list grants the default
 * notification panel, and animates pending items when tapped.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPanel : ContentView, IConditionalView
    {
        public NotificationPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Recomputed on every read, matching the enum value's name as a string against
        /// Store.Components.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.DefaultNotificationPanel.ToString());

        private void OnPendingItemTapped(object sender, EventArgs e){
            // Animates the tapped item itself.
            App.ClickAnimationEffect(sender as StackLayout);
        }
    }
}
