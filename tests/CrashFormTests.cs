using System;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using ImaapServer;
using Naxam.Controls.Forms;
using Naxam.Mapbox;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// A new crash record as a reporter makes it from the footer's "+" (the admin user would get the incident page).
    /// Field ids are those of the server's data.json.
    /// </summary>
    public abstract class NewCrashHarness : Harness
    {
        /// <summary>Signs in as a reporter, taps "+", accepts the declaration and waits for the bound primary page.</summary>
        protected async Task<CrashPrimaryPage> OpenNewCrash()
        {
            StartServer("reporter");
            await SignedIn();
            await Do(() => Screen.Tap("create.png"));
            // Declare returns only once the primary page's Next command can run, so the cast below
            // finds that page on screen.
            await Declare();
            return (CrashPrimaryPage)Screen.CurrentPage;
        }

        /// <summary>Next on the primary page, the secondary page's severity (null leaves it empty) and counts, Next.</summary>
        protected async Task ToFirstVehicle(string severity, int vehicles = 1, int casualties = 0)
        {
            await Do(() => Screen.Tap("Next"));
            // Input given before Bound would be taken as the saved value, not as a change, so the
            // picks and counts wait for the bound page.
            await Until(() => Screen.CurrentPage is CrashSecondaryPage && Screen.Describe().Contains("Number of vehicles") && Bound());
            if (severity != null)
                await Do(() => Screen.Pick("Severity", severity));
            await Do(() => Screen.Type("Number of vehicles", vehicles.ToString()));
            await Do(() => Screen.Tap("Enter More Details"));
            await Do(() => Screen.Type("Number of casualties", casualties.ToString()));
            await Do(() => Screen.Tap("Next"));
            await OnVehicle(1);
        }

        /// <summary>
        /// Matching VehicleIndex keeps the move from one vehicle page to the next from passing as
        /// arrival, since both are VehiclePage.
        /// </summary>
        protected async Task OnVehicle(int index) =>
            await Until(() => Screen.CurrentPage is VehiclePage page && ((VehicleViewModel)page.BindingContext).VehicleIndex == index
                && Screen.Describe().Contains("Vehicle type") && Bound());

        /// <summary>Waits for the casualty page's fields; its vehicle picker is set just after them, in the background.</summary>
        protected async Task OnCasualty()
        {
            await Until(() => Screen.CurrentPage is CasualtyPage && Screen.Describe().Contains("Casualty class") && Bound());
            // No visible sign marks the picker as set, so a fixed pause and an idle wait let that
            // background work end.
            await Task.Delay(300);
            await StandIn.Idle();
        }

        /// <summary>The one crash record the server holds.</summary>
        protected Arf ServerCrash()
        {
            // Assert.Single fails unless the server holds exactly one crash.
            var state = ServerState<ServerState>();
            lock (state)
                return ImaapServer.ServerState.Clone(Assert.Single(state.Crashes.Values).Arf);
        }

        protected static string Value(Section section, long fieldId) => ImaapServer.ServerState.ValueOf(section, fieldId);

        /// <summary>
        /// Single throws when the section lacks the field or holds it twice.
        /// </summary>
        protected static string Value(DataViewType section, long fieldId) => section.FieldValues.Single(f => f.FormFieldId == fieldId).Value;
    }

    public class CrashFormTests : NewCrashHarness
    {
        [Fact]
        public void A_new_crash_saves_its_primary_fields_and_keeps_its_server_id_online() => StandIn.Run(async () =>
        {
            var page = await OpenNewCrash();
            // The tapped point becomes the crash's location and is checked below as fields 104 and
            // 105.
            await Do(() => page.FindByName<MapView>("Map").TapMap(new LatLng(51.52, -0.1)));
            await Do(() => Screen.Pick("Date & Time of Crash", "2024-05-31"));
            await ToFirstVehicle("Serious");
            await Do(() => Screen.Pick("Vehicle type", "Car"));
            await Do(() => Screen.Tap("Next"));
            await Until(() => Screen.CurrentPage is AttachmentsPage);

            var crash = ServerCrash(); // one crash for the saves of all three pages
            Assert.Equal("51.52", Value(crash.Crash, 104));
            Assert.Equal("-0.1", Value(crash.Crash, 105));
            // Field 102 holds Unix seconds; only the date is compared, so the time of day does not
            // matter.
            Assert.Equal(new DateTime(2024, 5, 31), long.Parse(Value(crash.Crash, 102)).UnixTimeStampToDateTime()?.Date);
            Assert.Equal("12", Value(crash.Crash, 106));
            var record = Assert.Single(App.Database.GetCrashRecords());
            // The local record keeps the server's id both in its own column and inside its stored
            // details.
            Assert.Equal(crash.Id, record.CrashId);
            Assert.Equal(crash.Id, record.CrashDetails.Crash.Id);
        });

        [Fact]
        public void Offline_a_new_crash_is_kept_pending_on_the_device_and_sent_when_back_online() => StandIn.Run(async () =>
        {
            // The crash takes this position as its location with no map tap, as the 51.5074 below
            // shows.
            StandInDevice.Position = new Location(51.5074, -0.1278);
            await OpenNewCrash();
            // The network goes off after the form opens, so the saves from Next onwards have to be
            // kept on the device.
            Network(false);
            await ToFirstVehicle("Slight");

            var pending = Assert.Single(App.Database.GetPendingCrashRecords());
            // A CrashId of 0 means the server has not yet given the record an id.
            Assert.Equal(0, pending.CrashId);
            Assert.Equal("51.5074", Value(pending.CrashDetails.Crash, 104));
            Assert.Empty(ServerState<ServerState>().Crashes);

            Network(true);
            // A server id on the local record shows that the pending copy was sent.
            await Until(() => App.Database.GetCrashRecords().Single().CrashId > 0);
            Assert.Equal("13", Value(ServerCrash().Crash, 106));
        });

        [Fact]
        public void An_empty_mandatory_field_is_marked_when_the_form_opens_again_and_the_crash_stays_incomplete() => StandIn.Run(async () =>
        {
            await OpenNewCrash();
            await Do(() => Screen.Tap("Next"));
            await Until(() => Screen.Describe().Contains("Number of vehicles") && Bound());
            // On the first visit no marker shows, although Severity is still empty.
            Assert.DoesNotContain("info_dialog.png", Screen.Describe());

            await Do(() => Screen.Tap("Next"));
            await OnVehicle(1);
            // Coming back to the secondary page is what brings up the marker for the empty field.
            await Do(() => Screen.Back());
            await Until(() => Screen.CurrentPage is CrashSecondaryPage && Screen.Describe().Contains("info_dialog.png"));

            Assert.Contains("Severity is required", ((CrashSecondaryViewModel)Screen.CurrentPage.BindingContext).FormFieldsMandatory.Single(f => f.FormFieldId == 106).ValidationMessage);
            Assert.Equal((short)CrashRecordStatus.Incomplete, Assert.Single(App.Database.GetCrashRecords()).Status);
        });
    }
}
