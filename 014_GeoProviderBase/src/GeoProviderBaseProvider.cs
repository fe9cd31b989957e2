/*
 * Lazily created singleton that geocodes an address through Google and asks a MapQuest image
 * provider for a static map of a coordinate. Setting Key creates that provider with UseOSM on, so
 * Key must be set before GetStaticMapImage returns a path; until then it returns an empty string.
 */
using System;
using System.Linq;
using Geocoding;
using Geocoding.Google;

namespace GeoProviderBase
{
    public class GeoProviderBaseProvider
    {
        MapQuestStaticMapImageProvider _staticMapImageProvider;
        string _key;
        private static readonly Lazy<GeoProviderBaseProvider> Lazy =
            new Lazy<GeoProviderBaseProvider>(() => new GeoProviderBaseProvider());

        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                // Each assignment replaces the provider; a blank key makes its constructor throw
                // after _key has already taken the new value.
                _staticMapImageProvider = new MapQuestStaticMapImageProvider(_key) { UseOSM = true };
            }
        }

        public static GeoProviderBaseProvider Instance
        {
            get { return Lazy.Value; }
        }

        private readonly IGeocoder _geocoder = new GoogleGeocoder();

        public string CustomMarkerUrl;

        private GeoProviderBaseProvider() { }

        public Tuple<double, double> GetLocationByAddress(string address)
        {
            var adresses = _geocoder.Geocode(address);
            // Reuses the sequence when it is already an array, so the geocoder result is
            // enumerated only once.
            var adressesArr = adresses as Address[] ?? adresses.ToArray();
            // No match yields (0, 0); otherwise the first result's latitude and longitude are
            // returned.
            return adressesArr.Any()
                ? new Tuple<double, double>(adressesArr.First().Coordinates.Latitude, adressesArr.First().Coordinates.Longitude)
                : new Tuple<double, double>(0, 0);
        }

        public string GetStaticMapImage(double locationLat, double locationLong, int zoomLevel = 15)
        {
            return _staticMapImageProvider != null ? _staticMapImageProvider.GetStaticMapImage(new Location(locationLat, locationLong), zoomLevel, CustomMarkerUrl) : string.Empty;
        }
    }
}
