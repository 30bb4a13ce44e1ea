/*
 * Content view whose Show flag is true only while Store.Components holds the NotifyStakeholders
 * privilege name.
 */
using System;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotifyStakeholders : ContentView, IConditionalView
    {
        public NotifyStakeholders()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Compares against the enum member's name as a string, so a differently spelled or cased
        /// entry in Store.Components makes this false.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.NotifyStakeholders.ToString());
    }
}
