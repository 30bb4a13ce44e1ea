using Xamarin.Essentials;

namespace SelviVik.Xamarin
{
    /// <summary>
    /// Whether the device can reach the internet now.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    /// <summary>
    /// Reads the device's network state.
    /// </summary>
    public class XFConnectivity : IConnectivity
    {
        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;
    }
}
