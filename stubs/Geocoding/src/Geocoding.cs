// Stand-in for the Geocoding.net library (Geocoding, Geocoding.Google; served by no registry), used by
// 014_GeoProviderBase: the synchronous IGeocoder.Geocode(address) over the Google geocoding XML answer.
// The endpoint comes from the appSetting GoogleGeocodeUrl (default the Google XML API), the key from GoogleApiKey.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Geocoding
{
	public interface IGeocoder
	{
		IEnumerable<Address> Geocode (string address);
	}

	public class Location
	{
		public double Latitude { get; private set; }

		public double Longitude { get; private set; }

		public Location (double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
		}
	}

	public abstract class Address
	{
		public string FormattedAddress { get; private set; }

		public Location Coordinates { get; private set; }

		protected Address (string formattedAddress, Location coordinates)
		{
			FormattedAddress = formattedAddress;
			Coordinates = coordinates;
		}

		public override string ToString ()
		{
			return FormattedAddress;
		}
	}
}

namespace Geocoding.Google
{
	public class GoogleAddress : Address
	{
		/// <summary>
		/// Type is the raw text of the result's first type element in this stub, while the library
		/// gives a GoogleAddressType enum.
		/// </summary>
		public string Type { get; private set; }

		public GoogleAddress (string type, string formattedAddress, Location coordinates)
			: base (formattedAddress, coordinates)
		{
			Type = type;
		}
	}

	public class GoogleGeocoder : IGeocoder
	{
		private const string DefaultUrl = "https://maps.googleapis.com/maps/api/geocode/xml";

		public string ServiceUrl { get; set; }

		public string ApiKey { get; set; }

		public GoogleGeocoder ()
		{
			ServiceUrl = ConfigurationManager.AppSettings ["GoogleGeocodeUrl"];
			if (string.IsNullOrEmpty (ServiceUrl))
				ServiceUrl = DefaultUrl;
			ApiKey = ConfigurationManager.AppSettings ["GoogleApiKey"];
		}

		/// <summary>
		/// Asks the service; ZERO_RESULTS gives an empty list, any other status but OK throws.
		/// </summary>
		public IEnumerable<Address> Geocode (string address)
		{
			if (string.IsNullOrEmpty (address))
				throw new ArgumentNullException ("address");
			var url = ServiceUrl + "?address=" + Uri.EscapeDataString (address) + "&sensor=false";
			if (!string.IsNullOrEmpty (ApiKey))
				url += "&key=" + Uri.EscapeDataString (ApiKey);
			string answer;
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
				answer = client.DownloadString (url);
			return ParseResponse (XDocument.Parse (answer));
		}

		private static IEnumerable<Address> ParseResponse (XDocument document)
		{
			var root = document.Root;
			var status = (string)root.Element ("status");
			if (status == "ZERO_RESULTS")
				return new Address[0];
			if (status != "OK")
				throw new GoogleGeocodingException (status, (string)root.Element ("error_message"));
			return root.Elements ("result").Select (result => {
				var location = result.Element ("geometry").Element ("location");
				return (Address)new GoogleAddress (
					(string)result.Element ("type"),
					(string)result.Element ("formatted_address"),
					new Location (
						double.Parse ((string)location.Element ("lat"), CultureInfo.InvariantCulture),
						double.Parse ((string)location.Element ("lng"), CultureInfo.InvariantCulture)));
			}).ToArray ();
		}
	}

	public class GoogleGeocodingException : Exception
	{
		/// <summary>
		/// Status is the raw status text in this stub, while the library gives a GoogleStatus enum.
		/// </summary>
		public string Status { get; private set; }

		public GoogleGeocodingException (string status, string message)
			: base (string.Format ("Google geocoding failed: {0}{1}", status, string.IsNullOrEmpty (message) ? "" : " (" + message + ")"))
		{
			Status = status;
		}
	}
}
