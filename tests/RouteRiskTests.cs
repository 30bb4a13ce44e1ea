using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using ServerState = ImaapServer.ServerState;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using Xamarain.Form.ComplexViews;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Route risks: adding one online and offline, the map of them, a version conflict, the add page's panel.
    /// </summary>
    public class RouteRiskTests : Harness
    {
        [Fact]
        public void A_saved_risk_reaches_the_server_and_one_saved_offline_follows_when_the_network_returns() => StandIn.Run(async () =>
        {
            await SignIn();
            StandInDevice.Position = new Location(51.5308, -0.1238);

            await AddRisk("Pothole", "Station Road");
            // With no map tap, the risk takes the position set above, so its latitude reaches the
            // server as 51.5308.
            Assert.Contains(Server().RouteRisks.Values, r => r.Description == "Station Road" && r.MasterId == 11 && r.Lat == "51.5308");

            Network(false);
            // Back to the Dashboard, where the second add starts.
            await Do(() => Screen.Tap("home_page_select.png"));
            // The tap moves the risk's location away from the device's, and this latitude is
            // checked at the end.
            await AddRisk("Faded crossing", "Depot Lane", new LatLng(51.4995, -0.09));
            var pending = App.Database.GetRouteRiskDataRecords().Single(r => r.Description == "Depot Lane");
            Assert.Equal(RouteRiskDataSaveStatus.Pending, pending.Status);
            Assert.DoesNotContain(Server().RouteRisks.Values, r => r.Description == "Depot Lane");

            Network(true);
            // Waits until the pending record is marked Saved, which shows it was sent.
            await Until(() => App.Database.GetRouteRiskDataRecords().Single(r => r.Description == "Depot Lane").Status == RouteRiskDataSaveStatus.Saved);
            Assert.Contains(Server().RouteRisks.Values, r => r.Description == "Depot Lane" && r.MasterId == 13 && r.Lat == "51.4995");
        });

        [Fact]
        public void The_map_shows_only_the_risks_inside_the_visible_area_and_of_the_type_picked() => StandIn.Run(async () =>
        {
            await SignIn();
            await Do(() => Screen.Tap("map_view.png"));
            // Two markers show before the camera moves.
            await Until(() => Markers().Length == 2);

            // With latitudes 51.50 to 51.52 in view, only the risk at 51.508 stays inside.
            await Do(() => Screen.Map.MoveCamera(new LatLng(51.51, -0.13), 14, new LatLngBounds(new LatLng(51.50, -0.14), new LatLng(51.52, -0.12))));
            await Until(() => Markers().Length == 1);
            Assert.Equal(51.508, Markers()[0].Coordinates.Lat);

            // The wider view brings both markers back, so the type filter that follows is what
            // removes one.
            await Do(() => Screen.Map.MoveCamera(new LatLng(51.52, -0.14), 12, new LatLngBounds(new LatLng(51.45, -0.2), new LatLng(51.6, -0.05))));
            await Until(() => Markers().Length == 2);
            await Do(() => Screen.Tap("Select route-risk data type"));
            // Typing filters the types, and the wait lets the Blind bend option appear before it
            // is tapped.
            await Do(() => Screen.Type("Select route-risk data type", "bend"));
            await Until(() => Screen.Describe().Contains("- Blind bend"));
            await Do(() => Screen.Tap("Blind bend"));
            await Until(() => Markers().Length == 1);
            Assert.Equal(51.54, Markers()[0].Coordinates.Lat);
        });

        [Fact]
        public void A_version_conflict_offers_the_servers_copy_and_Download_takes_it() => StandIn.Run(async () =>
        {
            await SignIn();
            // The change is made under the state's lock, the same object ServerCrash-style readers
            // lock.
            lock (Server())
            {
                Server().RouteRisks[7002].Description = "Changed by someone else";
                // With the server at row version 2, the app's save of its older copy meets a
                // conflict.
                Server().RouteRisks[7002].RowVersion = 2;
            }

            // Only the alert whose accept button is Download is answered yes.
            StandIn.AnswerAlert = alert => alert.Accept == "Download";
            await Do(() => Screen.Tap("Blind bend"));
            await Do(() => Screen.Tap("edit.png"));
            await Do(() => Screen.Type("Assigned Road", "My change"));
            await Do(() => Screen.Tap("Save"));
            // Taking the server's copy sets the local row version to the server's 2.
            await Until(() => App.Database.GetRouteRiskDataRecords().Single(r => r.Id == 7002).RowVersion == 2);

            Assert.Contains("alert:  | This record has been updated by another user. Download the latest version?", StandIn.Dialogs);
            Assert.Equal("Changed by someone else", App.Database.GetRouteRiskDataRecords().Single(r => r.Id == 7002).Description);
            // The typed "My change" is gone from the screen as well.
            Assert.Contains("Changed by someone else", Screen.Describe());
        });

        [Fact]
        public void The_add_pages_panel_opens_on_a_handle_tap_and_follows_a_drag() => StandIn.Run(async () =>
        {
            await SignIn();
            await Do(() => Screen.Tap("Add"));
            var popover = Find<PopoverView>(Screen.CurrentPage);
            var handle = popover.HandlerTemplate.View;
            var panel = (View)handle.Parent.Parent;
            // The panel's parent gives the full height, and the panel opens at 57% of it.
            var height = ((View)panel.Parent).Height;
            Assert.Equal(height * 0.57, panel.HeightRequest, 3);

            // Each tap on the handle switches the panel between full height and 57%.
            await Do(() => handle.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(handle));
            Assert.Equal(height, panel.HeightRequest, 3);
            await Do(() => handle.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(handle));
            Assert.Equal(height * 0.57, panel.HeightRequest, 3);

            var pan = panel.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
            await Do(() => pan.SendPanStarted(panel, 1));
            await Task.Delay(40); // the panel follows a drag at most every 30 ms
            await Do(() => pan.SendPan(panel, 0, -50, 1));
            // Dragging up by 50, a negative y, grows the panel by 50; the check is to whole units.
            Assert.Equal(height * 0.57 + 50, panel.HeightRequest, 0);
        });

        private ServerState Server() => ServerState<ServerState>();

        /// <summary>
        /// Only symbol annotations count as risk markers.
        /// </summary>
        private static SymbolAnnotation[] Markers() => Screen.Map.Annotations.OfType<SymbolAnnotation>().ToArray();

        /// <summary>
        /// Signs in as a reporter, who may add and list route risks, and waits for the Dashboard's route risks.
        /// </summary>
        private async Task SignIn()
        {
            StartServer("reporter");
            await SignedIn();
            // A Dashboard risk's description on screen shows that the list has loaded.
            await Until(() => Screen.Describe().Contains("Bend hidden by hedges"));
        }

        /// <summary>
        /// Adds a risk from the Dashboard at the device's position, or where the map is tapped.
        /// </summary>
        private async Task AddRisk(string feature, string road, LatLng? tap = null)
        {
            await Do(() => Screen.Tap("Add"));
            // The add page reports its first marker once it has placed the risk's location.
            await Until(() => Screen.Describe().Contains("markers: 0:"));
            if (tap.HasValue)
                await Do(() => Screen.Map.TapMap(tap.Value));
            // Save stays disabled until a feature and a road are given.
            Assert.Contains("[Save] (disabled)", Screen.Describe());
            await Do(() => Screen.Tap("down_arrow.png"));
            await Do(() => Screen.Tap(feature));
            await Do(() => Screen.Type("Assigned Road", road));
            await Do(() => Screen.Tap("Save"));
            // Returning to the records page shows that the save has ended.
            await Until(() => Screen.CurrentPage is CrashRecordsPage);
        }

        /// <summary>
        /// Searches depth-first through logical children and returns the first match, or null if
        /// there is none.
        /// </summary>
        private static T Find<T>(Element element) where T : Element =>
            element as T ?? ((IElementController)element).LogicalChildren.Select(Find<T>).FirstOrDefault(found => found != null);
    }
}
