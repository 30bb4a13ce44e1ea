/*
 * Exercises CrashDatabase and ImaapLocalPersistence through App.Database, with no server or screen
 * involved. Record builds a CrashRecord whose details are an ArfType serialized to JSON: one crash
 * part, two vehicles and one casualty, each holding a single field value, so reads check the whole
 * round trip. The tests cover reading a record back, route-risk masters joined to their feature
 * names, an offline risk that survives a refresh, offline deletes, the pending count, and the kept
 * sign-in token.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using IdentityModel.Client;
using Newtonsoft.Json;
using SQLite;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The local store (CrashDatabase) in a data folder of each test's own.
    /// </summary>
    public class DataLayerTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the
        /// route-risk test opens this folder's database file directly.
        /// </summary>
        private readonly string folder = TestData.NewFolder();

        private static DataViewType Part(long id, string value) => new DataViewType
        {
            Id = id,
            FieldValues = new List<FormFieldValueViewType> { new FormFieldValueViewType { FormFieldId = 1, Value = value } }
        };

        /// <summary>
        /// The crash id is used both as the record's CrashId and as the details' Id.
        /// </summary>
        private static CrashRecord Record(long crashId, short status) => new CrashRecord
        {
            CrashId = crashId,
            Status = status,
            CrashDetailsJsonString = JsonConvert.SerializeObject(new ArfType
            {
                Id = crashId,
                Crash = Part(crashId, "Two cars at the junction"),
                Vehicles = new List<DataViewType> { Part(1, "Car"), Part(2, "Van") },
                Casualties = new List<DataViewType> { Part(1, "Driver") }
            })
        };

        [Fact]
        public async Task A_crash_record_with_two_vehicles_and_a_casualty_reads_back_whole()
        {
            // Server id 0 with status 3 is a record the server has never accepted.
            var record = Record(0, 3);
            await App.Database.SaveRecord(record);

            // The read uses the local row id left on record by the save, not CrashId.
            var stored = App.Database.GetCrashRecordById(record.Id).CrashDetails;
            Assert.Equal("Two cars at the junction", stored.Crash.FieldValues[0].Value);
            Assert.Equal(new[] { "Car", "Van" }, stored.Vehicles.Select(v => v.FieldValues[0].Value));
            Assert.Equal("Driver", Assert.Single(stored.Casualties).FieldValues[0].Value);
        }

        [Fact]
        public void A_route_risk_master_reads_back_with_its_feature_names()
        {
            App.Database.AddRouteRisk(new RouteRiskMaster { Id = 1, RouteRiskFeatureId = 5 });
            // A second connection writes the feature and its name straight into the same file, and
            // GetRouteRiskMasters has to join them to the master.
            using (var db = new SQLiteConnection(Path.Combine(folder, "iMaapCrashDB_3.17.db3")))
            {
                db.Insert(new RouteRiskFeatureViewType { Id = 5 });
                db.Insert(new RouteRiskFeatureNameViewType { Id = 9, RouteRiskFeatureId = 5, LanguageId = 1, Name = "Pothole" });
            }

            var master = Assert.Single(App.Database.GetRouteRiskMasters());
            Assert.Equal("Pothole", Assert.Single(master.RouteRiskFeatureViewType.RouteRiskFeatureNames).Name);
        }

        [Fact]
        public async Task A_risk_saved_offline_stays_beside_the_servers_risks_when_the_list_is_refreshed()
        {
            // Saved as a local record with no id, as an offline save leaves it.
            await new ImaapLocalPersistence(App.Database, null).SaveRouteRiskData(new RouteRiskDataRecord { Description = "Depot Lane", MasterId = 13 });

            // Depot Lane is not in the list passed in, so it can only come back from the local
            // store.
            var stored = App.Database.SaveAllRouteRiskRecords(new List<RouteRiskData> { new RouteRiskData { Id = 7, Description = "Station Road", MasterId = 11 } });

            // Sorting makes the check independent of the order in which the rows are stored.
            Assert.Equal(new[] { "Depot Lane", "Station Road" }, stored.Select(r => r.Description).OrderBy(d => d));
        }

        [Fact]
        public async Task Deleting_a_sent_crash_offline_queues_a_delete_request_and_a_never_sent_one_does_not()
        {
            var persistence = new ImaapLocalPersistence(App.Database, null);
            // Server id 41 with status 4 stands for a crash the server has accepted.
            App.Database.SaveCrashRecord(Record(41, 4));
            var unsent = Record(0, 3);
            App.Database.SaveCrashRecord(unsent);

            await persistence.DeleteCrashRecords(new List<CrashDeleteRequest> { new CrashDeleteRequest { CrashId = 41, RowVersion = 2 } }, offline: true);
            // The never-sent record is addressed by its local row id, with a row version of -111.
            await persistence.DeleteCrashRecords(new List<CrashDeleteRequest> { new CrashDeleteRequest { CrashId = unsent.Id, RowVersion = -111 } }, offline: true);

            // Only the crash the server knew is queued for deletion; both are gone from the crash
            // records.
            Assert.Equal(41, Assert.Single(App.Database.GetDeletedCrashRecords()).CrashId);
            Assert.Empty(App.Database.GetCrashRecords());
        }

        [Fact]
        public void Only_records_not_accepted_by_the_server_count_as_pending()
        {
            App.Database.SaveCrashRecord(Record(1, 4));
            App.Database.SaveCrashRecord(Record(0, 3));
            App.Database.SaveCrashRecord(Record(0, 1));

            // Of the three records, the one with status 4 and a server id is left out, which
            // leaves 2.
            Assert.Equal(2, App.Database.GetPendingCrashRecordCount());
        }

        [Fact]
        public void A_cleared_token_is_kept_as_the_earlier_sign_in()
        {
            // The token is read from the access_token part of the redirect URL's fragment.
            App.Database.SetAuthResponse(new AuthorizeResponse("https://app.example/AuthRedirect.html#access_token=abc&state=s"));
            Assert.Equal("abc", App.Database.GetAuthResponse().AccessToken);

            App.Database.SetAuthResponse(null);

            Assert.Null(App.Database.GetAuthResponse());
            // The earlier response is kept as a string that still contains the old token.
            Assert.Contains("abc", App.Database.GetLastAuthResponse());
        }
    }
}
