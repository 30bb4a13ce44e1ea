/*
 * A XAML view that reports itself shown only when the SearchRecord privilege name appears in
 * Store.Components.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchRecord : ContentView, IConditionalView
    {
        public SearchRecord()
        {
            this.InitializeComponent();
        }
                
        /// <summary>
        /// The enum value's name is matched as a string, so this is true only if Components holds
        /// exactly "SearchRecord".
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.SearchRecord.ToString());
    }
}
