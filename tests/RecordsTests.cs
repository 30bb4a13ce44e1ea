/*
 * Tests the Crash Records page against a server started for the reporter, seeding crashes through
 * the server's own HTTP route rather than through the app. RecordsWithTwoCrashes is the shared
 * setup: it saves two crashes, opens the menu and waits for the view model's list. OpenSearch
 * waits for the search popup to load, and Rows reads the listed rows from the screen description.
 * The tests cover the list's order, caching of dashboard crashes, a search kept in the device
 * store and run offline, and deletes that are confirmed online, queued offline, or queued by an
 * earlier run and sent once the page appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Host;
using Microsoft.AspNetCore.Hosting.Server;
using Xamarin.Forms;
using Xunit;
using Server = ImaapServer.ServerState;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The Crash Records page: the user's records, search, and delete online and offline.
    /// </summary>
    public class RecordsTests : Harness
    {
        /// <summary>
        /// Signs in as the reporter, who saves two crashes on the server (CR-OLD on 1 May 2024,
        /// CR-NEW on 2 May, listed first), and opens Crash Records from the menu.
        /// </summary>
        private async Task<CrashRecordsViewModel> RecordsWithTwoCrashes()
        {
            // The crashes are posted after sign-in with two different unix dates, so the order of
            // the list can be checked.
            StartServer("reporter");
            var app = await SignedIn();
            await ServerCrash("CR-OLD", "1714521600");
            await ServerCrash("CR-NEW", "1714608000");

            ((MainPage)app.MainPage).IsPresented = true;
            await Do(() => Screen.Tap("Crash Records"));
            // The view model is taken while its list may still be empty; Until then waits on its
            // Crashes collection.
            var records = (CrashRecordsViewModel)Screen.CurrentPage.BindingContext;
            await Until(() => records.Crashes.Count == 2);
            return records;
        }

        /// <summary>
        /// Saves a crash through the server's own route (as the admin).
        /// </summary>
        private static async Task ServerCrash(string reference, string unixDate)
        {
            using (var http = new HttpClient())
            {
                // The token from Token is valid for an hour and goes in the private token header.
                http.DefaultRequestHeaders.Add("x-bif-private-token", Token(TimeSpan.FromHours(1)).AccessToken);
                // Doubled braces are literal braces in the interpolated string; field 101 carries
                // the reference and 102 the date as unix seconds, the field that ValueOf(…, 101)
                // reads back in the delete tests.
                var arf = $"{{\"Crash\":{{\"FieldValues\":[{{\"FormFieldId\":101,\"Value\":\"{reference}\"}},{{\"FormFieldId\":102,\"Value\":\"{unixDate}\"}},{{\"FormFieldId\":106,\"Value\":\"12\"}}]}}}}";
                (await http.PostAsync(Base + "crash/api/crashdetails", new StringContent(arf, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Opens the search popup and waits until it has put the saved search into its fields, which it does in the background.
        /// </summary>
        private static async Task OpenSearch(string icon)
        {
            await Do(() => Screen.Tap(icon));
            // CurrentPage can briefly be another page or have no context, so the null-conditional
            // chain keeps the wait from throwing.
            await Until(() => (Screen.CurrentPage?.BindingContext as CrashSearchViewModel)?.SeverityPickerItems != null);
        }

        /// <summary>
        /// List rows are the description lines that start with "- ".
        /// </summary>
        private static string[] Rows() => Screen.Describe().Split('\n').Where(line => line.StartsWith("- ")).ToArray();

        [Fact]
        public void Crash_records_lists_the_users_records_newest_first() => StandIn.Run(async () =>
        {
            await RecordsWithTwoCrashes();

            var rows = Rows();
            Assert.Equal(2, rows.Length);
            // CR-NEW has the larger date, so it must be first.
            Assert.Contains("CR-NEW", rows[0]);
            Assert.Contains("CR-OLD", rows[1]);
            Assert.Equal(2, App.Database.SearchForCrashes(null).Count);
        });

        [Fact]
        public void The_dashboards_recent_crashes_are_kept_on_the_device_also_without_a_casualty_count() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            // The crash is saved before sign-in, so it exists by the time the dashboard loads.
            await ServerCrash("CR-OLD", "1714521600"); // its fields hold no number of casualties
            await SignedIn();

            // Keys.Single also asserts that the server holds exactly this one crash.
            var id = ServerState<Server>().Crashes.Keys.Single();
            await Until(() => App.Database.GetCrashRecords().Any(r => r.CrashId == id));
        });

        [Fact]
        public void A_search_narrows_the_list_and_is_kept_until_cleared() => StandIn.Run(async () =>
        {
            var records = await RecordsWithTwoCrashes();
            // A crash begun on the device has no reference number until the server has it.
            var draft = new CrashRecord { Status = (short)CrashRecordStatus.Incomplete, CreatedBy = "reporter" };
            App.Database.SaveCrashRecord(draft);
            App.Database.SaveCrash(new Crash { CrashRecordId = draft.Id, CrashDate = DateTime.Today, Status = draft.Status });

            await OpenSearch("search.png");
            await Do(() => Screen.Type("Crash Ref. No.", "CR-NEW"));
            await Do(() => Screen.Tap("Apply"));
            // Apply filters the list and stores the search parameters on the device, which the
            // asserts below read back.
            await Until(() => records.Crashes.Count == 1);

            Assert.Contains("CR-NEW", Assert.Single(Rows()));
            // The search icon changes to searched_mark.png while a search is active, and later
            // popups are opened through it.
            Assert.Contains("searched_mark.png", Screen.Describe());
            Assert.Equal("CR-NEW", App.Database.GetSearchCrashParameterAsync().ReferenceNumber);

            // A reference typed past the field's 15 characters keeps what fits, and matches nothing.
            await OpenSearch("searched_mark.png");
            await Do(() => Screen.Type("Crash Ref. No.", "CR-NEW-AND-MORE-TEXT"));
            await Do(() => Screen.Tap("Apply"));
            await Until(() => records.Crashes.Count == 0);
            // Fifteen characters cut the typed text to exactly "CR-NEW-AND-MORE", which no crash
            // has.
            Assert.Equal("CR-NEW-AND-MORE", App.Database.GetSearchCrashParameterAsync().ReferenceNumber);
            Assert.Contains("No records available", Screen.Describe());

            await OpenSearch("searched_mark.png");
            await Do(() => Screen.Tap("Clear"));
            await Until(() => records.Crashes.Count == 3);
            // After Clear, the stored search is gone.
            Assert.Null(App.Database.GetSearchCrashParameterAsync(true));

            // With the server out of reach the search runs on the records kept on the device.
            await ServerState<IServer>().StopAsync(CancellationToken.None);
            await Do(() => Screen.Type("Crash Ref. No.", "CR-OLD"));
            await Do(() => Screen.Tap("Apply"));
            // The single CR-OLD row here can only come from the records kept on the device.
            await Until(() => records.Crashes.Count == 1);
            Assert.Contains("CR-OLD", Assert.Single(Rows()));
        });

        [Fact]
        public void An_online_delete_removes_the_record_on_the_server_and_the_device_once_confirmed() => StandIn.Run(async () =>
        {
            var records = await RecordsWithTwoCrashes();
            // With no automatic answer, alerts wait in StandIn.Pending until Screen.Answer
            // replies.
            StandIn.AnswerAlert = null;
            var server = ServerState<Server>();

            await Do(() => Screen.Tap("Delete"));
            await Do(() => Screen.Answer("No"));
            // Answering No leaves both crashes on the server.
            Assert.Equal(2, server.Crashes.Count);

            await Do(() => Screen.Tap("Delete"));
            await Do(() => Screen.Answer("Yes"));
            // The success message is awaited in the pending alerts, and the list is checked only
            // after OK is answered.
            await Until(() => StandIn.Pending.Any(d => d.Message == "The crash record was deleted."));
            await Do(() => Screen.Answer("OK"));
            await Until(() => records.Crashes.Count == 1);

            Assert.Equal("CR-OLD", Server.ValueOf(server.Crashes.Values.Single().Arf.Crash, 101));
            Assert.Equal("CR-OLD", App.Database.SearchForCrashes(null).Single().ReferenceNumber);
            // An online delete leaves nothing queued on the device.
            Assert.Empty(App.Database.GetDeletedCrashRecords());
        });

        [Fact]
        public void An_offline_delete_is_queued_and_sent_when_the_network_comes_back() => StandIn.Run(async () =>
        {
            var records = await RecordsWithTwoCrashes();
            // Every alert is answered yes, so the delete is confirmed without Screen.Answer.
            StandIn.AnswerAlert = a => true;
            var server = ServerState<Server>();
            // With the network off, the delete takes effect on the device and is queued for the
            // server.
            Network(false);

            await Do(() => Screen.Tap("Delete"));
            await Until(() => records.Crashes.Count == 1);

            Assert.Equal("CR-OLD", App.Database.SearchForCrashes(null).Single().ReferenceNumber);
            Assert.Single(App.Database.GetDeletedCrashRecords());
            // The server still has both crashes while the request waits in the queue.
            Assert.Equal(2, server.Crashes.Count);

            Network(true);
            // Once the network is back, the queued delete is sent and the queue emptied; both
            // happen in the background, so both are polled.
            await Until(() => server.Crashes.Count == 1);
            await Until(() => !App.Database.GetDeletedCrashRecords().Any());
            Assert.Equal("CR-OLD", Server.ValueOf(server.Crashes.Values.Single().Arf.Crash, 101));
        });
    
        [Fact]
        public void A_delete_queued_in_an_earlier_run_is_sent_when_crash_records_appears_and_stays_off_the_list() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            Registered();
            await ServerCrash("CR-OLD", "1714521600");
            await ServerCrash("CR-NEW", "1714608000");
            var server = ServerState<Server>();
            // The larger key is taken as CR-NEW's, which the final check on CR-OLD bears out.
            var newId = server.Crashes.Keys.Max();
            // The delete request is written into the device store before the app launches, so it
            // is already queued when the app starts.
            OnDevice(db => db.DeleteCrashRecords(new List<CrashDeleteRequest> { new CrashDeleteRequest { CrashId = newId, RowVersion = 1 } }, true));
            var app = await Launch();
            await Until(() => app.MainPage is MainPage);

            ((MainPage)app.MainPage).IsPresented = true;
            await Do(() => Screen.Tap("Crash Records"));
            var records = (CrashRecordsViewModel)Screen.CurrentPage.BindingContext;

            // Opening Crash Records sends the queued delete, which leaves one crash on the server
            // and an empty queue.
            await Until(() => server.Crashes.Count == 1 && !App.Database.GetDeletedCrashRecords().Any());
            await Until(() => records.Crashes.Count == 1);
            // The remaining row must be CR-OLD, so the deleted crash stays off the list.
            Assert.Equal("CR-OLD", records.Crashes.Single().ReferenceNumber);
        });
    }
}
