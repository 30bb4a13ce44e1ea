// Device stand-in for this project: the controls the host and the tests use to play the phone's part (network switch,
// position fix, the file a camera or gallery hands back). The app itself never calls this class.
namespace Xamarin.Essentials
{
    public static class StandInDevice
    {
        /// <summary>Whether the phone has internet access now.</summary>
        public static bool NetworkOn { get; private set; } = true;

        /// <summary>The position the GPS reports; null while there is no fix.</summary>
        public static Location Position { get; set; }

        /// <summary>The file the next camera or gallery pick answers with (taken once); null = the user cancels.</summary>
        public static string NextMediaFile { get; set; }

        /// <summary>Switches the network off or on; raises Connectivity.ConnectivityChanged when the state changes.</summary>
        public static void SetNetwork(bool on)
        {
            if (on == NetworkOn)
                return;
            NetworkOn = on;
            Connectivity.RaiseChanged();
        }

        /// <summary>A fresh device: network on, no fix, no media file, no ConnectivityChanged subscribers.</summary>
        public static void Reset()
        {
            NetworkOn = true;
            Position = null;
            NextMediaFile = null;
            Connectivity.ClearSubscribers();
        }
    }
}
