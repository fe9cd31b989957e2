/*
 * Resolves a free-text address to a latitude/longitude pair through one lazily created,
 * process-wide Google geocoder, using the first match.
 */
using System;
using System.Linq;
using Geocoding;
using Geocoding.Google;

namespace GeoProviderBase
{
    public class Geocoder
    {
        private static readonly Lazy<Geocoder> Lazy =
            new Lazy<Geocoder>(() => new Geocoder());

        public static Geocoder Instance 
        { 
            get { return Lazy.Value; }
        }

        private readonly Geocoding.IGeocoder _geocoder = new Geocoding .Google.GoogleGeocoder();
     
        private Geocoder()  
        {
        }

        public Tuple<double, double> GetLocationByAddress(string address)
        {
            var geocode = _geocoder.Geocode(address);
            // Materializes the result once so Any and First don't enumerate the geocoder's
            // sequence twice.
            var addresses = geocode as Address[] ?? geocode.ToArray();
            if (addresses.Any())
            {
                return new Tuple<double, double>(addresses.First().Coordinates.Latitude, addresses.First().Coordinates.Longitude);
            }
            // An empty result returns (0, 0) rather than null or an exception.
            return new Tuple<double, double>(0,0);
        }
    }
}
