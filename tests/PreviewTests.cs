/*
 * Runs the crash preview on top of CrashFlow's sign-in and crash-entry steps and reads the
 * preview's state through its view model. A crash made offline with a photo must show its counts
 * and no validation flags, and must be stored locally with the photo's bytes. Once the network
 * returns, it must be sent with the attachment. A record with an empty mandatory field gets its
 * vehicle card flagged and keeps its status after sending. Notifying stakeholders reaches the
 * server only when online.
 */
using System.IO;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Host;
using ImaapServer;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The crash preview (CrashPreviewPage), notifying stakeholders, and sending records saved offline.
    /// </summary>
    public class PreviewTests : CrashFlow
    {
        /// <summary>
        /// Null while another page is current, so the waits below that use ?. stay false until the
        /// preview shows.
        /// </summary>
        private static CrashPreviewViewModel Preview => Screen.CurrentPage?.BindingContext as CrashPreviewViewModel;

        [Fact]
        public void A_crash_saved_offline_is_previewed_and_sent_with_its_photo_when_the_network_returns() => StandIn.Run(async () =>
        {
            await SignIn();
            Network(false);
            var attachments = await NewCrash(casualty: true);
            await Attach("Take photo", "kerb.jpg");
            await Until(() => attachments.ClickedPhotoCount == 1);
            await Do(() => Screen.Tap("Save & View"));
            // The counts are strings; "1" appears only after the photo has been counted.
            await Until(() => Preview?.CrashDetails.NumberOfAttachments == "1");

            var details = Preview.CrashDetails;
            Assert.Equal(("1", "1"), (details.NumberOfVehicles, details.NumberOfCasualties));
            Assert.False(details.IsValidationVisible || details.IsValidationVisibleForVehicles || details.IsValidationVisibleForCasualties);
            var record = App.Database.GetCrashRecords().Single();
            // Status 3 while unsent; it turns to 4 once the server accepts the record.
            Assert.Equal(3, record.Status);
            // The file kept on the device must match the photo byte for byte.
            Assert.Equal(Photo, File.ReadAllBytes(App.Database.GetAttachmentsOfCrash(record.Id).Single().FilePath));

            Network(true);
            await Until(() => App.Database.GetCrashRecords().Single().Status == 4);

            var server = ServerState<ServerState>();
            var sent = server.Crashes.Values.Single().Arf;
            // The local record's CrashId is the id the server gave the sent crash.
            Assert.Equal(App.Database.GetCrashRecords().Single().CrashId, sent.Id);
            Assert.Equal((1, 1), (sent.Vehicles.Count, sent.Casualties.Count));
            Assert.Equal(sent.Id, server.Attachments.Values.Single().CrashId);
            Assert.Equal(Photo, server.Attachments.Values.Single().Data);
        });

        [Fact]
        public void A_record_with_an_empty_mandatory_field_shows_its_card_flagged_and_stays_incomplete() => StandIn.Run(async () =>
        {
            await SignIn();
            Network(false);
            await ToVehicle();
            await Do(() => Screen.Tap("Save & View"));
            await Do(() => Screen.Tap("I Agree"));
            await Until(() => Preview?.CrashDetails.NumberOfVehicles == "1");

            // Only the vehicle card is flagged; the crash-level flag stays off.
            Assert.True(Preview.CrashDetails.IsValidationVisibleForVehicles);
            Assert.False(Preview.CrashDetails.IsValidationVisible);
            Assert.Equal(1, App.Database.GetCrashRecords().Single().Status);

            Network(true);
            await Until(() => App.Database.GetCrashRecords().Single().CrashId > 0);
            // The record is sent, as its server id shows, yet its status stays 1.
            Assert.Equal(1, App.Database.GetCrashRecords().Single().Status);
        });

        [Fact]
        public void Notify_stakeholders_reaches_the_server_only_when_online() => StandIn.Run(async () =>
        {
            await SignIn();
            await NewCrash();
            await Do(() => Screen.Tap("Save & View"));
            await Until(() => Preview?.CrashDetails.NumberOfVehicles == "1");
            var server = ServerState<ServerState>();

            Network(false);
            // Offline, the tap sends nothing; the check runs right after Do's idle wait.
            await Do(() => Screen.Tap("mail_icon.png"));
            Assert.Empty(server.Notices);

            Network(true);
            await Do(() => Screen.Tap("mail_icon.png"));
            await Until(() => server.Notices.Count == 1);
            // The notice names the crash's server id and the signed-in user.
            Assert.Equal((server.Crashes.Keys.Single(), "reporter"), (server.Notices[0].CrashId, server.Notices[0].User));
        });
    }
}
