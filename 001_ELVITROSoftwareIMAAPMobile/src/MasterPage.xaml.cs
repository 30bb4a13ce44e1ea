/*
 * Builds the app's side menu: each time the page appears it shows the stored user's name and a
 * default picture, builds the menu entries (one gated on a component privilege) and binds them and
 * a one-entry website list to two list views. While shown, it listens for "PAGE_SELECTED" messages
 * and rebuilds the menu so only the entry whose title matches the message is marked selected.
 */
using System;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using ELVITRO.Software.IMAAPMobile.Views;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Data;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Resources;

namespace ELVITRO.Software.IMAAPMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : ContentPage
	{

		private ListView ListView => listView;
        private ObservableCollection<MasterPageItem> MasterPageItems { get; set; }
        private ObservableCollection<MasterPageItem> WebsiteItems { get; set; }

		public MasterPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
            PopulateMenu();
            // Subscribed after PopulateMenu so MasterPageItems is already built when a message
            // arrives; the matched entry takes every field from the message, others keep their own
            // with IsSelected false, so a title matching nothing leaves no entry selected.
            MessagingCenter.Subscribe <object, MasterPageItem>(this, "PAGE_SELECTED", (sender, args) =>
			{
				var newMasterPageItems = new ObservableCollection<MasterPageItem>();
                foreach (var item in MasterPageItems)
                {
                    if (item.Title == args.Title)
                        newMasterPageItems.Add(new MasterPageItem() { Title = args.Title, IconSource = args.IconSource, Selected_IconSource = args.Selected_IconSource, TargetType = args.TargetType, IsSelected = true });
					else
						newMasterPageItems.Add(new MasterPageItem() { Title = item.Title, IconSource = item.IconSource, Selected_IconSource = item.Selected_IconSource, TargetType = item.TargetType, IsSelected = false });
                }
				// Clears the old collection before swapping in the new one, which the list view
				// still shows until ItemsSource is reassigned below.
				MasterPageItems.Clear();
				MasterPageItems = newMasterPageItems;
				ListView.ItemsSource = MasterPageItems;

            });
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Pairs with the subscription in OnAppearing so selection messages are not handled
			// while the page is hidden.
			MessagingCenter.Unsubscribe<object, MasterPageItem>(this, "PAGE_SELECTED");
		}

		public void PopulateMenu()
		{
            // The privilege may be null, in which case the profile name is set to null rather than
            // throwing.
            var privilege = App.Database.GetUserPrivilege();
            ProfileName.Text = privilege?.UserName;
            ProfilePicture.Source = ImageSource.FromResource("ELVITRO.Software.IMAAPMobile.Resources.Images.default_user.png");
			// Must run before binding, since it creates both collections that the two list views
			// receive.
			AddPrivilegdeMasterItems();
			listviewWebsite.ItemsSource = WebsiteItems;
            ListView.ItemsSource = MasterPageItems;
        }

		private void AddPrivilegdeMasterItems()
		{
			var masterPages = new List<MasterPageItem>();
            // Dashboard starts selected; the menu ends up with three entries, or four when the
            // crash records entry is allowed.
            masterPages.Add(new MasterPageItem() { Title = ImaapMobile.TitleDashboard, IconSource = ImaapMobile.IconDashboard, Selected_IconSource = ImaapMobile.IconDashboard_Selected, IsSelected = true, TargetType = typeof(Dashboard) });

            // Matches the enum member's name as a string against the stored component list; the
            // title is passed through the instance-specific label converter.
            if (Store.Components.Contains(ComponentPrivilege.RecordsListing.ToString()))                                                                                       
                masterPages.Add(new MasterPageItem() { Title = new InstanceSpecificLabelConverter().Convert(ImaapMobile.TitleCrashRecords, null, null, null).ToString(), IconSource = ImaapMobile.IconCrashRecords, Selected_IconSource = ImaapMobile.IconCrashRecords_Selected, IsSelected = false, TargetType = typeof(CrashRecordsPage) });

            masterPages.Add(new MasterPageItem() { Title = ImaapMobile.TitleAboutUs, IconSource = ImaapMobile.IconAboutUs, Selected_IconSource = ImaapMobile.IconAboutUs_Selected, IsSelected = false, TargetType = typeof(AboutUsPage) });
            masterPages.Add(new MasterPageItem() { Title = ImaapMobile.TitleLogout, IconSource = ImaapMobile.IconLogout, Selected_IconSource = ImaapMobile.IconLogout_Selected, IsSelected = false, TargetType = typeof(LogoutPage) });

            MasterPageItems = new ObservableCollection<MasterPageItem>(masterPages);

            // Kept in a separate collection bound to its own list view, so selection messages
            // never touch it.
            WebsiteItems = new ObservableCollection<MasterPageItem>  
            {
                new MasterPageItem() { Title= ImaapMobile.TitleiMAAPWeb, IconSource = ImaapMobile.IconWebSite, Selected_IconSource =   ImaapMobile.IconWebSite , IsSelected = false, TargetType = typeof(ELVITRO.Software.IMAAPMobile.Views.iMAAPWebApplicationPage) },

			};

		}
    }
}
