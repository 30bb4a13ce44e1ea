// Device stand-in for this project: the GPS, answering with the position the host sets (StandInDevice.Position).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The last fix, or null when the GPS has none (as a phone that never had one).</summary>
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        /// <summary>A fresh fix, or null at once when there is none (as a request that timed out).</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(Fix());

        static Location Fix()
        {
            var position = StandInDevice.Position;
            return position == null ? null : new Location(position.Latitude, position.Longitude);
        }
    }
}
