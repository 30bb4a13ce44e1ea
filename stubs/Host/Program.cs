// Xamarin.Forms platform stand-in for this project: the start program. It starts the app as a phone would, prints what
// the screen shows, and takes from standard input, one a line, what a user would do by touch.
#nullable disable
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Host
{
    public static class Program
    {
        const string Help = "commands: tap <text> | type <field> = <text> | pick <field> = <value> | answer <button> | back"
            + " | menu | resume | net off | net on | position <lat> <long> | media <file path> | sketch <png file>"
            + " | touch <x> <y> | map tap <lat> <long> | map marker <n> | map move <lat> <long> [zoom] | show | quit";

        // Where the canvas on screen, if any, has its drawn image written after each command.
        static readonly string CanvasFile = Path.Combine(Path.GetTempPath(), $"host-canvas-{Environment.ProcessId}.png");

        public static int Main()
        {
            // The app keeps its data under LocalApplicationData, which is $XDG_DATA_HOME here, taken as given.
            Console.WriteLine($"data folder: {Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}");
            StandIn.Init();
            StandIn.AnswerAlert = null; // dialogs wait for the user's answer
            StandIn.AnswerSheet = null;
            StandIn.AnswerPrompt = null;
            try
            {
                StandIn.Run(Session, Timeout.InfiniteTimeSpan);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine($"The app crashed: {e}");
                return 1;
            }
        }

        static async Task Session()
        {
            StandIn.Start(new ELVITRO.Software.IMAAPMobile.App());
            await Show();
            Console.WriteLine(Help);
            while (true)
            {
                var line = await Task.Run(Console.ReadLine); // the main loop keeps running while the user thinks
                if (line == null || line.Trim() == "quit")
                    Environment.Exit(0);
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                Console.WriteLine($"> {line}");
                try
                {
                    if (!Do(line))
                        Console.WriteLine(Help);
                }
                catch (ScreenException e)
                {
                    Console.WriteLine($"?? {e.Message}");
                }

                await Show();
            }
        }

        static bool Do(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            var equals = rest.IndexOf('=');
            var field = equals < 0 ? null : rest.Substring(0, equals).Trim();
            var value = equals < 0 ? null : rest.Substring(equals + 1).Trim();
            switch (verb)
            {
                case "tap" when rest.Length > 0: Screen.Tap(rest); return true;
                case "type" when field != null: Screen.Type(field, value); return true;
                case "pick" when field != null: Screen.Pick(field, value); return true;
                case "answer" when rest.Length > 0: Screen.Answer(rest); return true;
                case "back":
                    if (!Screen.Back())
                        Console.WriteLine("(nothing handled back: on a phone the app would close)");
                    return true;
                case "net" when rest == "off" || rest == "on": StandInDevice.SetNetwork(rest == "on"); return true;
                case "media" when rest.Length > 0: StandInDevice.NextMediaFile = rest; return true;
                case "sketch" when rest.Length > 0: // the drawing the user made in the sketch page's browser, which is not rebuilt here
                    var drawing = "data:image/png;base64," + Convert.ToBase64String(File.Exists(rest) ? File.ReadAllBytes(rest) : throw new ScreenException($"No file {rest}."));
                    StandIn.AnswerJavaScript = script => script == "ConvertToBase64()" ? drawing : null;
                    return true;
                case "show": return true;
                case "resume": StandIn.App?.SendResume(); return true; // the user comes back to the app
                case "menu" when StandIn.App?.MainPage is FlyoutPage flyout: flyout.IsPresented = true; return true; // the navigation bar's menu button
                case "map" when rest.StartsWith("marker "): Screen.Map.TapMarker(rest.Substring(7).Trim()); return true;
                case "map":
                    var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var numbers = words.Skip(1).Select(w => double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN).ToList();
                    if (numbers.Count < 2 || numbers.Any(double.IsNaN) || (words[0] != "tap" && words[0] != "move"))
                        return false;
                    if (words[0] == "tap")
                        Screen.Map.TapMap(new Naxam.Mapbox.LatLng(numbers[0], numbers[1]));
                    else
                        Screen.Map.MoveCamera(new Naxam.Mapbox.LatLng(numbers[0], numbers[1]), numbers.Count > 2 ? numbers[2] : (double?)null);
                    return true;
                case "touch":
                case "position":
                    var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var first)
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var second))
                        return false;
                    if (verb == "touch")
                        Screen.Touch(new Point(first, second));
                    else
                        StandInDevice.Position = new Location(first, second);
                    return true;
                default: return false;
            }
        }

        static async Task Show()
        {
            if (!await StandIn.Idle(TimeSpan.FromSeconds(10)))
                Console.WriteLine("(the app is still busy)");
            Console.Write(Screen.Describe());
            lock (XF.Material.Forms.UI.Dialogs.MaterialDialog.Snackbars) // snackbars shown since the last look
            {
                for (; snackbarsSeen < XF.Material.Forms.UI.Dialogs.MaterialDialog.Snackbars.Count; snackbarsSeen++)
                    Console.WriteLine($"(snackbar) {XF.Material.Forms.UI.Dialogs.MaterialDialog.Snackbars[snackbarsSeen]}");
            }

            for (; viewerSeen < AttachmentViewer.Opened.Count; viewerSeen++) // files opened in the platform's viewer
                Console.WriteLine($"(viewer) {AttachmentViewer.Opened[viewerSeen]}");
            if (Screen.Canvas?.LastSnapshot is SkiaSharp.SKImage drawn)
            {
                using (var png = drawn.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(CanvasFile, png.ToArray());
                Console.WriteLine($"(canvas) drawn image: {CanvasFile}");
            }
        }

        static int snackbarsSeen, viewerSeen;
    }
}
