/*
 * Drives the app's incident report through its screens against a server started by StartServer,
 * then checks what the device store and the server state hold. Every test builds on
 * SignInAndOpenReport, which waits for the form's view model to finish loading its pickers.
 * ReportIncident extends it by filling the form and reaching the attachments page. Each body runs
 * inside StandIn.Run, with screen actions made through Do and followed by Until wherever the app
 * works in the background, so assertions only see settled state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using ImaapServer;
using Naxam.Mapbox;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Incidents, as a trial officer reports them: the report form, the place search, the preview and submit.
    /// </summary>
    public class IncidentTests : Harness
    {
        [Fact]
        public void A_reported_incident_is_stored_with_its_area_and_severity() => StandIn.Run(async () =>
        {
            // Once this returns, the device store is expected to hold exactly one crash.
            await ReportIncident();

            // SearchForCrashes(null) is used as a search over every stored crash, so Assert.Single
            // fails if the form saved none or more than one.
            var crash = Assert.Single(App.Database.SearchForCrashes(null));
            Assert.Equal(12, crash.CrashSeverityId);
            Assert.Equal(21, crash.TestBedId);
            // The form's answers are kept as FieldValues keyed by form field id, not by property
            // name.
            var fields = App.Database.GetCrashRecordById(crash.CrashRecordId).CrashDetails.Crash.FieldValues;
            // GetFieldIds maps each property name to its field id on the Crash form, so the values
            // can be looked up below.
            var ids = App.Database.GetFieldIds(new List<string> { "CrashSeverityId", "TestBedAreaId", "TestBedSubAreaId", "CrashDescription", "LocationNorthing" }, FormIds.Crash);
            // Single throws if a field is missing or duplicated, so each listed property must be
            // stored exactly once.
            string Value(string property) => fields.Single(f => f.FormFieldId == ids[property]).Value;
            // The northing is the latitude tapped in ReportIncident, 51.5401, kept as text;
            // severity and test bed area appear both here and as columns on the crash.
            Assert.Equal(new[] { "12", "21", "31", "Lorry shed its load", "51.5401" },
                new[] { "CrashSeverityId", "TestBedAreaId", "TestBedSubAreaId", "CrashDescription", "LocationNorthing" }.Select(Value));
        });

        [Fact]
        public void Submit_adds_the_template_vehicle_and_notifies_the_managers_and_No_to_delete_keeps_the_incident() => StandIn.Run(async () =>
        {
            await ReportIncident();
            await Do(() => Screen.Tap("Save & View"));
            // The preview fills in after navigation, so the wait also looks for the entered text
            // and the Cancel button before anything is tapped.
            await Until(() => Screen.CurrentPage is IncidentPreviewPage && Screen.Describe().Contains("Lorry shed its load")
                && Screen.Describe().Contains("[Cancel]"));

            // Cancel asks to delete, and the alert's answer keeps the record: the preview stays
            // and the store still holds one crash.
            await Do(() => Screen.Tap("Cancel"));
            Assert.Contains("alert: Confirm Delete | Are you sure you want to delete this record?", StandIn.Dialogs);
            Assert.IsType<IncidentPreviewPage>(Screen.CurrentPage);
            Assert.Single(App.Database.SearchForCrashes(null));

            await Do(() => Screen.Tap("Submit"));
            await Do(() => Screen.Tap("Continue"));
            // The server's shared state is written from its own threads, so every read below takes
            // its lock.
            var state = ServerState<ServerState>();
            // Submit and Continue send the incident, and the notice arrives asynchronously, so the
            // count is polled.
            await Until(() => { lock (state) return state.Notices.Count == 1; });

            lock (state)
            {
                // Exactly one crash reaches the server, and it carries one vehicle although the
                // form entered none.
                var stored = Assert.Single(state.Crashes.Values).Arf;
                Assert.Single(stored.Vehicles);
                // The notice points at that crash and names the signed-in officer.
                Assert.Equal(stored.Id, state.Notices[0].CrashId);
                Assert.Equal("officer", state.Notices[0].User);
            }
        });

        [Fact]
        public void Edit_from_the_preview_leaves_only_the_preview_under_the_form() => StandIn.Run(async () =>
        {
            await ReportIncident();
            await Do(() => Screen.Tap("Save & View"));
            await Until(() => Screen.CurrentPage is IncidentPreviewPage && Screen.Describe().Contains("edit.png"));

            // The edit icon only appears once the preview has loaded, which the wait above checks.
            await Do(() => Screen.Tap("edit.png"));
            await Until(() => Screen.CurrentPage is ReportIncidentPage);
            // The first stack entry is skipped; after editing, only the preview and then the form
            // may remain, so the earlier form page must be gone.
            Assert.Equal(new[] { typeof(IncidentPreviewPage), typeof(ReportIncidentPage) },
                App.GetCurrentNavigation().NavigationStack.Skip(1).Select(page => page.GetType()));
        });

        [Fact]
        public void A_bound_form_enables_Add_Attachments_and_after_a_refused_Next_back_still_warns_of_unsaved_changes() => StandIn.Run(async () =>
        {
            await SignInAndOpenReport();
            // Next shows as disabled until the form is bound, so waiting for that text to go shows
            // the bind has finished.
            await Until(() => !Screen.Describe().Contains("[Next] (disabled)"));
            // The newline right after the label means no "(disabled)" follows it, so Add
            // Attachments is enabled.
            Assert.Contains("[Add Attachments]\n", Screen.Describe());

            await Do(() => Screen.Map.TapMap(new LatLng(51.5401, -0.1502)));
            await Do(() => Screen.Pick("Incident Severity Level", "Serious"));
            // With only location and severity set, the rationale and test bed are empty, so Next
            // is refused with the fill-all-fields alert, the only dialog so far.
            await Do(() => Screen.Tap("Next"));
            Assert.Equal($"alert: {ImaapMobile.AlertTitle} | {ImaapMobile.Message_FillAllFields}", Assert.Single(StandIn.Dialogs));
            // Back after that refusal must still raise the exit warning, and the form must stay
            // open.
            await Do(() => Screen.Tap("back_arrow.png"));

            Assert.Equal($"alert: {ImaapMobile.ArfExitAlertTitle} | {ImaapMobile.ArfExitMessage}", StandIn.Dialogs.Last());
            Assert.IsType<ReportIncidentPage>(Screen.CurrentPage);
        });

        [Fact]
        public void The_form_map_starts_at_the_users_centre_and_a_place_search_lists_matches_none_for_no_match_and_moves_to_the_one_picked() => StandIn.Run(async () =>
        {
            await SignInAndOpenReport();
            Assert.Equal(new LatLng(51.54, -0.15), Screen.Map.Center); // the officer's preferred centre
            // The location icon opens the place search, where each typed query replaces the last
            // one.
            await Do(() => Screen.Tap("location.png"));

            await Do(() => Screen.Type("Search Location", "junction"));
            // "junction" matches both junction entries and must not list Market Square.
            await Until(() => Screen.Describe().Contains("North Corridor Junction 5"));
            Assert.Contains("North Corridor Junction 4", Screen.Describe());
            Assert.DoesNotContain("Market Square", Screen.Describe());

            await Do(() => Screen.Type("Search Location", "nowhere"));
            // A query with no match empties the list, so no Junction text is left.
            await Until(() => !Screen.Describe().Contains("Junction"));

            await Do(() => Screen.Type("Search Location", "market"));
            await Until(() => Screen.Describe().Contains("Market Square"));
            // Picking a match returns to the form, writes the place's coordinates into the
            // location text and centres the map there.
            await Do(() => Screen.Tap("Market Square"));

            Assert.IsType<ReportIncidentPage>(Screen.CurrentPage);
            Assert.Contains("<51.508 , -0.1281>", Screen.Describe());
            Assert.Equal(new LatLng(51.508, -0.1281), Screen.Map.Center);
        });

        private async Task SignInAndOpenReport()
        {
            // Signs in as the officer; the wait below covers both the page switch and the view
            // model's background loading, since a pick made before its lists are set would find no
            // items.
            StartServer("officer");
            await SignedIn();
            await Do(() => Screen.Tap("Report Incident"));
            await Until(() => Screen.CurrentPage is ReportIncidentPage page && page.BindingContext is CrashPrimaryViewModel model
                && !model.IsBusy && model.SeverityLevelItems != null && model.TestBedAreas != null); // the pickers fill in the background
        }

        /// <summary>
        /// Reports an incident through the form, up to its attachments step.
        /// </summary>
        private async Task ReportIncident()
        {
            await SignInAndOpenReport();
            // This tap sets the location that the stored northing comes from.
            await Do(() => Screen.Map.TapMap(new LatLng(51.5401, -0.1502)));
            await Do(() => Screen.Pick("Incident Severity Level", "Serious"));
            await Do(() => Screen.Type("Incident Rationale", "Lorry shed its load"));
            await Do(() => Screen.Pick("Test Bed", "North Corridor"));
            // Once a test bed is picked, a second picker labelled with its name offers that bed's
            // sub-areas.
            await Do(() => Screen.Pick("North Corridor", "Junction 4"));
            await Do(() => Screen.Tap("Next"));
            // Next saves the form and moves on to the attachments page.
            await Until(() => Screen.CurrentPage is AttachmentsPage);
        }
    }
}
