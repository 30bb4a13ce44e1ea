/*
 * Walks a new crash through its vehicle and casualty pages using the inherited helpers
 * OpenNewCrash, ToFirstVehicle, OnVehicle and OnCasualty, then compares the server's copy of the
 * crash from ServerCrash with the one in the device store. Fields are read by form field id
 * through Value. The tests cover two vehicles and a casualty linked to one of them, a server
 * refusal while adding another page, marking damage on the vehicle diagram by touch, and
 * cancelling a changed vehicle on a saved casualty reached from the preview.
 */
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using ImaapServer;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The vehicles and casualties of a new crash, each page saved under the crash on the device and the server.
    /// </summary>
    public class VehicleCasualtyTests : NewCrashHarness
    {
        [Fact]
        public void Both_vehicles_and_the_casualty_with_its_vehicle_are_saved_under_the_crash() => StandIn.Run(async () =>
        {
            await OpenNewCrash();
            await ToFirstVehicle("Serious", vehicles: 2, casualties: 1);
            await Do(() => Screen.Pick("Vehicle type", "Car"));
            await Do(() => Screen.Tap("Next"));
            await OnVehicle(2);
            await Do(() => Screen.Pick("Vehicle type", "Bus"));
            await Do(() => Screen.Tap("Next"));
            await OnCasualty();
            // The casualty is tied to the second vehicle so that its stored link can be told apart
            // from the first.
            await Do(() => Screen.Pick("Associated Vehicle Number", "Vehicle 2"));
            await Do(() => Screen.Pick("Casualty class", "Passenger"));
            await Do(() => Screen.Pick("Casualty severity", "Slight"));
            await Do(() => Screen.Tap("Next"));
            await Until(() => Screen.CurrentPage is AttachmentsPage);

            var crash = ServerCrash();
            // Field 202 of each vehicle, in page order, holds the ids stored for Car and Bus.
            Assert.Equal(new[] { "51", "52" }, crash.Vehicles.Select(v => Value(v, 202)));
            var casualty = Assert.Single(crash.Casualties);
            // Fields 302 to 304 hold the associated vehicle's number, 2, and then the ids stored
            // for the picked class and severity.
            Assert.Equal(new[] { "2", "62", "73" }, new[] { 302L, 303, 304 }.Select(id => Value(casualty, id)));
            var stored = Assert.Single(App.Database.GetCrashRecords()).CrashDetails;
            // The device must hold the same vehicle ids as the server, which shows each vehicle
            // was saved on both.
            Assert.Equal(crash.Vehicles.Select(v => v.Id), stored.Vehicles.Select(v => v.Id));
            Assert.Equal("2", Value(stored.Casualties.Single(), 302));
        });

        [Fact]
        public void Adding_a_vehicle_or_casualty_that_the_server_refuses_shows_why_and_stays_on_the_page() => StandIn.Run(async () =>
        {
            await OpenNewCrash();
            await ToFirstVehicle("Serious", vehicles: 1, casualties: 1);
            var reporter = ServerState<ServerState>().Data.Users.Single(u => u.Login == "reporter");
            // With the reporter's CanSaveCrash turned off, the server refuses saves, and the
            // refusal alert below has an empty title.
            reporter.CanSaveCrash = false;
            const string refused = "alert:  | You are not allowed to save crash records.";

            await Do(() => Screen.Tap("add_more.png"));
            await Until(() => StandIn.Dialogs.Contains(refused));
            // After the refusal the app must still be on vehicle 1.
            await OnVehicle(1);

            reporter.CanSaveCrash = true;
            // Saving is allowed again, so Next saves the vehicle and moves on to the casualty.
            await Do(() => Screen.Tap("Next"));
            await OnCasualty();
            reporter.CanSaveCrash = false;
            // Dialogs are cleared so that the wait below can only see the new refusal.
            StandIn.Dialogs.Clear();
            await Do(() => Screen.Tap("add_more.png"));
            await Until(() => StandIn.Dialogs.Contains(refused));
            // Settled lets any pending navigation finish before the page is checked to still be
            // casualty index 1.
            await Settled();
            Assert.True(Screen.CurrentPage is CasualtyPage page && ((CasualtyViewModel)page.BindingContext).CasualtyIndex == 1);
        });

        [Fact]
        public void Damage_marked_on_the_diagram_is_stored_with_the_vehicle_and_leaving_unsaved_asks_first() => StandIn.Run(async () =>
        {
            await OpenNewCrash();
            await ToFirstVehicle("Slight");
            await Do(() => Screen.Pick("Vehicle type", "Car"));
            // Enter More Details shows the damage field, whose icon opens the diagram popup.
            await Do(() => Screen.Tap("Enter More Details"));
            await Do(() => Screen.Tap("multiselect_image.png"));
            await Until(() => Screen.CurrentPage is VehicleDamageCIControl);
            var popup = (VehicleDamageCIControl)Screen.CurrentPage;
            var canvas = popup.FindByName<SKCanvasView>("skCanvas");
            var scale = (float)(canvas.Width / 960); // the diagram's pixels onto the canvas
            // Both points share a height on the 960-pixel-wide diagram, the roof at x 357 and the
            // underside at x 600, scaled onto the canvas.
            var roof = new SKPoint(357 * scale, 450 * scale);
            var underside = new SKPoint(600 * scale, 450 * scale);
            // Reads one pixel of the canvas's last drawn snapshot; the bitmap is disposed after
            // each read.
            SKColor At(SKPoint point)
            {
                using (var drawn = SKBitmap.FromImage(canvas.LastSnapshot))
                    return drawn.GetPixel((int)point.X, (int)point.Y);
            }

            await Until(() => canvas.LastSnapshot != null && At(roof).Alpha == 255); // the diagram is drawn
            await Do(() => canvas.SendTouch(SKTouchAction.Pressed, roof));
            // The underside stays unmarked, so a different colour at the roof shows that the touch
            // marked it.
            Assert.NotEqual(At(underside), At(roof)); // the roof is marked
            var outside = (AbsoluteLayout)((Grid)popup.Content).Children[0];
            // Tapping the layout around the diagram closes the popup and returns to the vehicle
            // page with Roof listed.
            await Do(() => outside.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(outside));
            await Until(() => Screen.CurrentPage is VehiclePage && Screen.Describe().Contains("Roof"));

            await Do(() => Assert.True(Screen.Back()));
            // Going back with the vehicle unsaved raises the exit alert exactly once.
            Assert.Equal($"alert: {ImaapMobile.ArfExitAlertTitle} | {ImaapMobile.ArfExitMessage}", Assert.Single(StandIn.Dialogs));
            await Do(() => Screen.Tap("Next"));
            await Until(() => Screen.CurrentPage is AttachmentsPage);
            // Next saves the vehicle, and field 206 then holds the id stored for the marked roof.
            Assert.Equal("105", Value(ServerCrash().Vehicles.Single(), 206));
        });

        [Fact]
        public void Cancelling_a_changed_vehicle_of_a_saved_casualty_shows_the_vehicle_it_keeps() => StandIn.Run(async () =>
        {
            await OpenNewCrash();
            await ToFirstVehicle("Serious", vehicles: 2, casualties: 1);
            await Do(() => Screen.Tap("Next"));
            await OnVehicle(2);
            await Do(() => Screen.Tap("Next"));
            await OnCasualty();
            await Do(() => Screen.Pick("Associated Vehicle Number", "Vehicle 2"));
            // Every alert is answered yes from here on, so the save raises no pending prompt.
            StandIn.AnswerAlert = a => true;
            await Do(() => Screen.Tap("Save & View"));
            await Do(() => Screen.Tap(ImaapMobile.IAgree));
            // The preview is awaited until its casualty list is loaded with the one casualty.
            await Until(() => Screen.CurrentPage is CrashPreviewPage page && ((CrashPreviewViewModel)page.BindingContext).CasualtiesDetails?.Count == 1);
            var preview = (CrashPreviewViewModel)Screen.CurrentPage.BindingContext; // its casualty rows are not reachable from the host
            await Do(() => preview.SelectCasualtyCommand.Execute(preview.CasualtiesDetails.Single()));
            // The wait also checks Bound() before the vehicle is changed.
            await Until(() => Screen.CurrentPage is CasualtyPage && Screen.Describe().Contains("[Cancel]") && Bound());

            await Do(() => Screen.Pick("Associated Vehicle Number", "Vehicle 1"));
            // Cancel drops the change to Vehicle 1.
            await Do(() => Screen.Tap("Cancel"));

            Assert.Contains("picker \"\": Vehicle 2", Screen.Describe());
            // The unlabelled picker shows Vehicle 2 again, and the server still stores 2 in field
            // 302.
            Assert.Equal("2", Value(ServerCrash().Casualties.Single(), 302));
        });
    }
}
