/*
 * Drives the signed-in app through its screens to a new crash's attachments page, then checks what
 * reaches the device database and the test server. CrashFlow holds the shared steps. SignIn starts
 * a server for a reporter. ToVehicle sets a GPS fix and fills the crash form up to the vehicle
 * page. NewCrash finishes the form up to AttachmentsPage and returns that page's view model.
 * Attach names the file that the next camera or gallery pick returns, then taps a button. Each
 * test in AttachmentTests runs inside StandIn.Run and calls SignIn and then NewCrash before it
 * touches attachments.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using ImaapServer;
using Xamarin.Essentials;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// A reporter's new crash, entered through the crash form as far as its attachments.
    /// </summary>
    public abstract class CrashFlow : Harness
    {
        /// <summary>
        /// Every attached file and the sketch get these bytes, so the tests can compare the data
        /// stored on the server with this array byte for byte.
        /// </summary>
        protected static readonly byte[] Photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };

        protected async Task SignIn()
        {
            StartServer("reporter");
            await SignedIn();
        }

        /// <summary>
        /// Opens a new crash (severity Slight, with one casualty when asked) and goes on to its vehicle.
        /// </summary>
        protected async Task ToVehicle(bool casualty = false)
        {
            // Sets a GPS fix before the form opens; without one, Geolocation returns null.
            StandInDevice.Position = new Location(51.5, -0.12);
            await Do(() => Screen.Tap("create.png"));
            await Declare();
            await Do(() => Screen.Tap("Next"));
            // The pick waits until the severity label is shown and Bound() also holds, so it does
            // not reach a half-built page.
            await Until(() => Screen.Describe().Contains("Severity*") && Bound());
            await Do(() => Screen.Pick("Severity*", "Slight"));
            // Typing one casualty makes NewCrash expect an extra casualty page after the vehicle
            // page.
            if (casualty)
            {
                await Do(() => Screen.Tap("Enter More Details"));
                await Do(() => Screen.Type("Number of casualties", "1"));
            }

            await Do(() => Screen.Tap("Next"));
            await Until(() => Screen.Describe().Contains("Vehicle type*") && Bound());
        }

        /// <summary>
        /// A new crash with a car (and a pedestrian when asked), up to its attachments page.
        /// </summary>
        protected async Task<AttachmentsViewModel> NewCrash(bool casualty = false)
        {
            await ToVehicle(casualty);
            await Do(() => Screen.Pick("Vehicle type*", "Car"));
            await Do(() => Screen.Tap("Next"));
            // That extra page sits between the vehicle page and the attachments page; it is filled
            // with a pedestrian of slight severity.
            if (casualty)
            {
                await Until(() => Screen.Describe().Contains("Casualty class*") && Bound());
                await Do(() => Screen.Pick("Casualty class*", "Pedestrian"));
                await Do(() => Screen.Pick("Casualty severity*", "Slight"));
                await Do(() => Screen.Tap("Next"));
            }

            await Until(() => Screen.CurrentPage is AttachmentsPage);
            // The tests read their photo, video and sketch counts from this view model.
            return (AttachmentsViewModel)Screen.CurrentPage.BindingContext;
        }

        /// <summary>
        /// The camera or gallery hands back this file when the button is tapped.
        /// </summary>
        protected async Task Attach(string button, string file)
        {
            // NextMediaFile is cleared by the first pick that takes it, so each call sets it
            // again. The file is written before the tap so that it exists with Photo's bytes when
            // the picked path is opened.
            StandInDevice.NextMediaFile = Path.Combine(Folder, file);
            File.WriteAllBytes(StandInDevice.NextMediaFile, Photo);
            await Do(() => Screen.Tap(button));
        }
    }

    /// <summary>
    /// Photos, videos and the collision sketch of a crash record (AttachmentsPage).
    /// </summary>
    public class AttachmentTests : CrashFlow
    {
        [Fact]
        public void A_photo_taken_for_a_new_crash_is_stored_under_it_and_listed_in_its_preview() => StandIn.Run(async () =>
        {
            await SignIn();
            var attachments = await NewCrash();

            await Attach("Take photo", "kerb.jpg");
            await Until(() => attachments.ClickedPhotoCount == 1);

            // Single() also asserts that exactly one crash record exists on the device.
            var record = App.Database.GetCrashRecords().Single();
            var stored = ServerState<ServerState>().Attachments.Values.Single();
            Assert.Equal(record.CrashId, stored.CrashId);
            Assert.Equal(Photo, stored.Data);
            // The device's attachment row must point at the server file by its stored id.
            Assert.Contains($"/files/{stored.Id}/", App.Database.GetAttachmentsOfCrash(record.Id).Single().AttachmentReferenceURL);

            await Do(() => Screen.Tap("Save & View"));
            await Until(() => (Screen.CurrentPage?.BindingContext as CrashPreviewViewModel)?.AttachmentList.Count == 1);
        });

        [Fact]
        public void A_deleted_photo_is_gone_on_the_device_and_the_server_and_answering_No_keeps_it() => StandIn.Run(async () =>
        {
            await SignIn();
            var attachments = await NewCrash();
            await Attach("Take photo", "kerb.jpg");
            await Attach("Take photo", "skid.jpg");
            await Until(() => attachments.ClickedPhotoCount == 2);
            var server = ServerState<ServerState>();

            // No alert answer has been set yet, so this tap leaves both photos in place: two on
            // the device and two on the server.
            await Do(() => Screen.Tap("closeicon.png"));
            Assert.Equal((2, 2), (attachments.ClickedPhotoCount, server.Attachments.Count));

            // From here on, an alert is accepted only when its accept button reads Yes.
            StandIn.AnswerAlert = alert => alert.Accept == "Yes";
            await Do(() => Screen.Tap("closeicon.png"));
            // The accepted tap removes kerb.jpg, which leaves only skid.jpg on the server and on
            // the device.
            await Until(() => attachments.ClickedPhotoCount == 1);

            Assert.EndsWith("skid.jpg", server.Attachments.Values.Single().FileName);
            Assert.EndsWith("skid.jpg", App.Database.GetAttachmentsOfCrash(App.Database.GetCrashRecords().Single().Id).Single().FileName);
        });

        [Fact]
        public void Tapping_a_photo_opens_the_viewer_and_a_video_the_player() => StandIn.Run(async () =>
        {
            await SignIn();
            var attachments = await NewCrash();
            await Attach("Take photo", "kerb.jpg");
            await Attach("Take video", "skid.mp4");
            await Until(() => attachments.VideoClickedCount == 1);

            // The photo is tapped by its file name and the video by its thumbnail image.
            await Do(() => Screen.Tap("kerb.jpg"));
            await Do(() => Screen.Tap("video_thumbnail.png"));

            Assert.Equal("image/* " + attachments.PhotoClicked.Single().FilePath, AttachmentViewer.Opened.Single());
            Assert.Equal(attachments.VideoClicked.Single().FilePath, Assert.IsType<VideoPlayerPage>(Screen.CurrentPage).BindingContext);
        });

        [Fact]
        public void A_drawn_collision_sketch_is_saved_as_a_png_attachment_of_its_crash() => StandIn.Run(async () =>
        {
            await SignIn();
            var attachments = await NewCrash();
            // The drawing runs in the sketch page's script in a browser; the web view answers for it.
            StandIn.AnswerJavaScript = script => script == "ConvertToBase64()" ? "data:image/png;base64," + Convert.ToBase64String(Photo) : null;

            // The sketch page shows a web view on the server's sketch address. Save asks that
            // page's script for ConvertToBase64(), and its data URL carries Photo, so the stored
            // bytes must equal Photo.
            await Do(() => Screen.Tap("Draw sketch"));
            Assert.Contains($"web: {Base}sketch/", Screen.Describe());
            await Do(() => Screen.Tap("Save"));
            await Until(() => attachments.DrawnSketchCount == 1);

            var stored = ServerState<ServerState>().Attachments.Values.Single();
            Assert.Equal(Photo, stored.Data);
            // The stored file name marks the attachment as the collision sketch.
            Assert.StartsWith("collisionsketch", stored.FileName);
        });
    }
}
