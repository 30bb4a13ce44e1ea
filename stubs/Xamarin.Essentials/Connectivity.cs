// Device stand-in for this project: network state as the phone reports it, switched by StandInDevice.SetNetwork.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public static class Connectivity
    {
        /// <summary>
        /// Only Internet or None here; Xamarin.Essentials can also report Local,
        /// ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => StandInDevice.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void RaiseChanged() =>
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));

        internal static void ClearSubscribers() => ConnectivityChanged = null;
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        internal ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }
}
