/*
 * Shows a Xamarin.Forms registration page whose data and behaviour come from a view model built
 * from app-wide services and the global logger. The page itself only recolours the email and
 * tenant-code fields: focusing one switches its label text and border to the highlight colour.
 * Leaving a field restores the dim colours only if it is empty, so a filled field keeps its
 * highlight.
 */
using System;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationScreen : ContentPage
    {
        private string unfocusedColor = "7f8086";
        private string focusedColor = "73b8ff";

        public RegistrationScreen()
        {
            // Set before InitializeComponent so the bindings declared in XAML find the view model
            // as soon as their elements are created.
            BindingContext = new RegistrationViewModel(App.UIThreadService, 
                                                       App.GetConnectivity,
                                                       Log.Logger, 
                                                       MessagingCenter.Instance,
                                                       App.RemoteService,
                                                       App.ImaapMobilePersistence,
                                                       App.Database);            
            InitializeComponent();
        }


        /// <summary>
        /// This handles the event when focus changes
        /// </summary>
        /// <param name="sender">Object that sent this event</param>
        /// <param name="e">The Event Args</param>
        void OnFocusChanged(object sender, EventArgs e)
        {
            // Each entry's own IsFocused is tested rather than the sender, so one handler can
            // serve both fields and changes only the one that has focus.
            if (email.IsFocused)
            { 
                emailField.TextColor = Color.FromHex(focusedColor);
                statusBorder.Color = Color.FromHex(focusedColor);
            }

            if (TenantCode.IsFocused)
            {
                TenantCodeLabel.TextColor = Color.FromHex(focusedColor);
                statusBorderTenant.Color = Color.FromHex(focusedColor);
            }
        }

        /// <summary>
        /// This handles the event when focus is out
        /// </summary>
        /// <param name="sender">Object that sent this event</param>
        /// <param name="e">The Event Args</param>
        void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            // Both conditions are needed: after typing "a" and leaving the email field, its label
            // and border stay highlighted.
            if (!email.IsFocused && string.IsNullOrEmpty(email.Text))
            {
                emailField.TextColor = Color.FromHex(unfocusedColor);
                // The border resets to its own fixed colour, not to unfocusedColor.
                statusBorder.Color = Color.FromHex("393b52");

            }
            if (!TenantCode.IsFocused && string.IsNullOrEmpty(TenantCode.Text))
            {
                TenantCodeLabel.TextColor = Color.FromHex(unfocusedColor);
                statusBorderTenant.Color = Color.FromHex("393b52");
            }
        }
    }
}
