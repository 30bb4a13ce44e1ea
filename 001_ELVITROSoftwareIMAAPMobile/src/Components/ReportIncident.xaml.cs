/*
 * A compiled XAML view whose Show property is true when Store.Components contains the string form
 * of the ReportAnIncident privilege.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.Interfaces;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportIncident : ContentView, IConditionalView
    {
        public ReportIncident()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being expression-bodied, this is re-evaluated on every read, so later changes to
        /// Store.Components are reflected the next time Show is checked.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.ReportAnIncident.ToString());
    }
}
