using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using Host;
using Xamarin.Forms;
using Xunit;
using Server = ImaapServer.ServerState;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The side menu and the Dashboard's panels follow the user's privileges.
    /// </summary>
    public class ShellTests : Harness
    {
        /// <summary>
        /// The cast throws if sign-in ended anywhere but MainPage, such as the unauthorized page,
        /// so the test fails at this point.
        /// </summary>
        private async Task<MainPage> SignIn()
        {
            return (MainPage)(await SignedIn()).MainPage;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void The_menu_offers_crash_records_only_with_the_listing_privilege_and_a_tap_opens_the_entry(bool listing) => StandIn.Run(async () =>
        {
            StartServer("viewer");
            if (!listing)
            {
                // This must come before SignIn, since the sign-in test shows that the app stores
                // the user's component privileges while signing in.
                ServerState<Server>().FindUser("viewer").Privileges.Remove(nameof(ComponentPrivilege.RecordsListing));
            }

            var main = await SignIn();
            // Opening the master pane puts the menu items on screen, so Describe and Tap can reach
            // them.
            main.IsPresented = true;
            var menu = ((MasterPage)main.Master).listView;

            // The "- Crash Records" form matches a menu entry. When listing is false, it must be
            // missing.
            Assert.Equal(listing, Screen.Describe().Contains("- Crash Records"));
            await Do(() => Screen.Tap("About Us"));

            Assert.IsType<AboutUsPage>(((NavigationPage)main.Detail).CurrentPage);
            // Single throws unless exactly one menu item is selected, so this also rules out a
            // stale selection.
            Assert.Equal("About Us", menu.ItemsSource.Cast<MasterPageItem>().Single(item => item.IsSelected).Title);
            Assert.False(main.IsPresented);
        });

        [Theory]
        [InlineData("admin", true)]
        [InlineData("reporter", false)]
        public void The_dashboard_shows_only_the_panels_the_user_holds(string user, bool incidentPanels) => StandIn.Run(async () =>
        {
            StartServer(user);
            await SignIn();

            // Waiting for the server's route risk text makes sure the dashboard's data has loaded
            // before the snapshot below.
            await Until(() => Screen.Describe().Contains("Pothole")); // the server's route risks
            var screen = Screen.Describe();
            Assert.Contains("Recent Crashes", screen);
            // The admin row expects both incident panels and the reporter row expects neither,
            // while Recent Crashes is shown to both.
            Assert.Equal(incidentPanels, screen.Contains("Latest Incidents"));
            Assert.Equal(incidentPanels, screen.Contains("Report Incident"));
        });

        [Fact]
        public void The_pending_count_counts_the_records_not_yet_sent() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            // Saved by the reporter in an earlier run (a creator given keeps the store from asking who is signed in).
            OnDevice(db =>
            {
                // There is one record per status, and the expected "2" at the end means one of
                // these three statuses is left out of the count.
                db.SaveCrashRecord(new CrashRecord { Status = (short)CrashRecordStatus.Pending, CreatedBy = "reporter" });
                db.SaveCrashRecord(new CrashRecord { Status = (short)CrashRecordStatus.Incomplete, CreatedBy = "reporter" });
                db.SaveCrashRecord(new CrashRecord { Status = (short)CrashRecordStatus.Completed, CreatedBy = "reporter" });
            });

            await SignIn();

            await Until(() => Screen.Describe().Contains("2 record(s) pending sync"));
        });
    
        [Fact]
        public void After_an_offline_sign_in_the_web_application_opens_without_a_token_once_online() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            await SignIn();
            await Settled();
            // Clearing the token after the sign-in has settled keeps the earlier sign-in's data on
            // the device but forces the next launch through the identity server.
            await App.AuthSvc.ClearToken();
            Network(false);
            var app = await Launch();
            await Do(() => Screen.Tap("Go Offline"));
            // The network comes back only after the offline sign-in, so the web link is opened
            // online without a token.
            Network(true);

            ((MainPage)app.MainPage).IsPresented = true;
            await Do(() => Screen.Tap("iMAAP Web"));

            // The web address must carry the x-app-client-token query parameter.
            Assert.Contains("web: " + Base + "web/?x-app-client-token=", Screen.Describe());
            Assert.DoesNotContain("x-bif-private-token", Screen.Describe());
        });
    }
}
