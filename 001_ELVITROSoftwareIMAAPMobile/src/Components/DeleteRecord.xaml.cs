/*
 * Shows its XAML content only when Store.Components holds the DeleteRecordFromPreview privilege
 * name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ELVITRO.Software.IMAAPMobile.Interfaces;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteRecord : ContentView,IConditionalView
    {
        public DeleteRecord()
        {
            InitializeComponent();
        }
        public bool Show
        {
            get
            {
                // The match is on the enum member's ToString name, so the list must hold that
                // exact string.
                return Store.Components.Contains(ComponentPrivilege.DeleteRecordFromPreview.ToString());
            }
        }
    }
}
