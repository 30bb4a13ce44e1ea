/*
 * Shows a field name and its description in a popup page by writing them into labels defined in
 * its XAML, and closes the topmost popup when the close handler fires.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DescriptionDialogControl : PopupPage
    {
        /// <summary>
        /// Write-only; it needs the labels that InitializeComponent creates in the constructor.
        /// </summary>
        public string FormFieldName
        {
            set { this.formFieldName.Text = value; }
        }
        public string Description
        {
            set { this.description.Text = value; }
        }
        public DescriptionDialogControl()
        {
            InitializeComponent();
        }
        void CloseDialog(object sender, System.EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
