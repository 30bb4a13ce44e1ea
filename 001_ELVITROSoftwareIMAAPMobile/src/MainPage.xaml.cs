/*
 * Sets up the app's menu-and-content shell. The constructor may send the user to login, then shows
 * the given page, or a dashboard if none is given. While the shell is visible, picks from both
 * menu lists go to one handler that swaps the content or the whole screen.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage(Page page = null)
        {
            InitializeComponent();
            // Construction goes on after this swap, so this instance still gets its detail.
            if (!App.AuthSvc.IsValid && App.GetConnectivity.IsConnected)
            {
                Application.Current.MainPage = new LoginPage(false);
            }
            if (page == null)
            {
                Detail = new NavigationPage(new Dashboard());
            }
            else
            {
                Detail = new NavigationPage(page);
            }

            this.IsGestureEnabled = Device.RuntimePlatform != Device.iOS;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Attaching here and detaching on disappearing keeps handlers from stacking over
            // repeated appearances.
            masterPage.listView.ItemSelected += OnItemSelected;
            masterPage.listviewWebsite.ItemSelected += OnItemSelected;
        }

        protected override void OnDisappearing()
        {
            masterPage.listView.ItemSelected -= OnItemSelected;
            masterPage.listviewWebsite.ItemSelected -= OnItemSelected;
        }

        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                // The web entry is matched by its title and replaces the entire main page.
                if (item.Title == ImaapMobile.TitleiMAAPWeb)
                {
                    App.UIThreadService.SetMainPage(new iMAAPWebApplicationPage());
                    return;
                }
                else
                {
                    // TargetType needs a parameterless constructor and must derive from Page, or
                    // this throws.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType));
                    ((Detail as NavigationPage).CurrentPage).Title = item.Title;

                    MessagingCenter.Send<object, MasterPageItem>(this, "PAGE_SELECTED", item);

                    // Clearing the selection lets the same item fire again.
                    masterPage.listView.SelectedItem = null;
                    IsPresented = false;
                }
            }
        }
    }
}
