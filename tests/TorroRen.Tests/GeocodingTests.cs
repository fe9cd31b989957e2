using System;
using GeoProviderBase;
using Xunit;

// Against the geocoding stand-in (stubs/geocoding, 127.0.0.1:18084, places in gazetteer.tsv); the test
// configuration sets GoogleGeocodeUrl=http://127.0.0.1:18084/maps/api/geocode/xml.
public class GeocodingTests
{
	[Fact]
	public void UnknownAddressGivesZeroPoint ()
	{
		Assert.Equal (Tuple.Create (0.0, 0.0), Geocoder.Instance.GetLocationByAddress ("Нигдевилль, ул. Несуществующая, 1"));
	}
}
