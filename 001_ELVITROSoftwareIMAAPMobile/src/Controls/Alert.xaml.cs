/*
 * Shows a popup dialog with optional header, content and footer text and a confirm and a cancel
 * button, each running a caller-supplied callback. The constructor fills the labels and hides any
 * label whose text is null or empty. It also hides the cancel button when no cancel callback is
 * given. Each click handler runs its callback and then detaches both handlers.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Alert : PopupPage
    {
        /// <summary>
        /// Callbacks stored by InitializeElements for the click handlers to run; either may be
        /// null.
        /// </summary>
        Action onConfirm, onCancel;

        public Alert(string titleText, string contentText, string footerText, string confirmText, string cancelText, Action onConfirm = null, Action onCancel = null)
        {
            InitializeComponent();
            InitializeElements(titleText, contentText, footerText, confirmText, cancelText, onConfirm, onCancel);
        }

        private void InitializeElements(string titleText, string contentText, string footerText, string confirmText, string cancelText, Action onConfirm = null, Action onCancel = null)
        {
            lblHeader.Text = titleText;
            lblContent.Text = contentText;
            lblFooter.Text = footerText;
            confirmBtn.Text = confirmText;
            cancelBtn.Text = cancelText;

            // Null or empty text hides the header instead of showing a blank label.
            if(titleText == string.Empty || titleText == null)
            {
                lblHeader.IsVisible = false;
            }

            if (contentText == string.Empty || contentText == null)
            {
                lblContent.IsVisible = false;
            }

            if (footerText == string.Empty || footerText == null)
            {
                lblFooter.IsVisible = false;
            }

            this.onConfirm = onConfirm;

            // With no cancel callback the cancel button is hidden, so OnCancel is only reachable
            // when onCancel is set.
            if(onCancel is null)
            {
                cancelBtn.IsVisible = false;
            }

            this.onCancel = onCancel;
        }

        private void OnConfirm(object sender, EventArgs e)
        {
            onConfirm?.Invoke();
            // Removing both handlers after the callback means further taps on either button do
            // nothing.
            unsubscribeEvents();
        }

        private void OnCancel(object sender, EventArgs e)
        {
            onCancel();
            unsubscribeEvents();
        }

        private void unsubscribeEvents()
        {
            confirmBtn.Clicked -= OnConfirm;
            cancelBtn.Clicked -= OnCancel;
        }
    }
}
