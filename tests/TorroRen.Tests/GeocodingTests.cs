using System;
using GeoProviderBase;
using Xunit;

// Against the geocoding stand-in (stubs/geocoding, 127.0.0.1:18084, places in gazetteer.tsv); the test
// configuration sets GoogleGeocodeUrl=http://127.0.0.1:18084/maps/api/geocode/xml.
public class GeocodingTests
{
	[Fact]
	public void KnownAddressGivesItsCoordinates ()
	{
		var point = Geocoder.Instance.GetLocationByAddress ("ул. Тверская, 7, Москва");

		Assert.Equal (55.75772, point.Item1, 5);
		Assert.Equal (37.613384, point.Item2, 5);
	}

	[Fact]
	public void UnknownAddressGivesZeroPoint ()
	{
		Assert.Equal (Tuple.Create (0.0, 0.0), Geocoder.Instance.GetLocationByAddress ("Нигдевилль, ул. Несуществующая, 1"));
	}
}
