/*
 * Shows a popup whose text depends on a numeric type: a stored statement for adding or saving a
 * crash, or a count of attachments that failed to save. The confirm button's handler only sends a
 * MessagingCenter message.
 */
using System;
using Rg.Plugins.Popup.Pages;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeclarationPage : PopupPage
    {
        //param 1 = Add Declaration,save declaration,
        public DeclarationPage(int declarationType, int value = 0, int attachmentCount = 0)
        {
            InitializeComponent();
            if (declarationType == 1)
            {
                // Reading .Result blocks the constructor until the settings lookup finishes.
                declaration.Text = App.Database.GetApplicationSettingByKey("ADD_CRASH_DECLARATION_STATEMENT").Result;
                declaration.IsVisible = true;
                confirmationButton.Text = ImaapMobile.Continue;
                confirmationButton.IsVisible = true;
            }
            else if(declarationType == 2){
                declaration.Text = App.Database.GetApplicationSettingByKey("SAVE_CRASH_DECLARATION_STATEMENT").Result;
                declaration.IsVisible = true;
                confirmationButton.Text = ImaapMobile.IAgree;
                confirmationButton.IsVisible = true;
            }else if(declarationType == 3){
                // With value 2 and attachmentCount 5 the text reads "2/5 attachments failed to
                // save. Please try again". The button is hidden, so this variant offers no
                // confirmation.
                declaration.Text = $"{value}/{attachmentCount} {"attachments failed to save. Please try again"}";
                declaration.IsVisible = true;
                confirmationButton.IsVisible = false;
            }

            // Taps on the background never dismiss the popup. Types other than 1, 2 or 3 leave the
            // label and button as the XAML defines them.
            CloseWhenBackgroundIsClicked = false;
        }

        public void OnConfirmationButtonClicked(object sender, EventArgs e)
        {
            // Sends the page itself as the sender under this fixed message name.
            MessagingCenter.Send((object) this, "EVENT_CLOSE_POP_UP_CONFIRMATION");
        }
    }
}
