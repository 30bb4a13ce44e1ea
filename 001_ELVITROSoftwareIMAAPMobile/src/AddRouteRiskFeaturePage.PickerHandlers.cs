/*
 * Focusing the picker opens its selection list, and each selection change copies the chosen item's
 * text into the label, so the label follows the picker.
 */
using System;

using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:File may only contain a single class", Justification = "Content.")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddRouteRiskFeaturePage : ContentPage
    {
        public AddRouteRiskFeaturePage()
        {
            InitializeComponent();
        }
        public void OpenRouteRiskFeaturePicker(object sender, EventArgs args)
        {
            routeRiskFeaturePicker.Focus();
        }
        public void FeatureSelectedIndexChanged(object sender, EventArgs args)
        {
            // The null-conditional sets the label text to null instead of throwing when nothing is
            // selected, as when SelectedIndex is -1.
            featureText.Text = routeRiskFeaturePicker.SelectedItem?.ToString();
        }
    }
}
