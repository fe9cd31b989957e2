// Stand-in for GMap.NET core types (PointLatLng, AccessMode, GMaps, map providers) used by TorroRen.CMS
// (PlayerWidget, the address tab map). No tiles are fetched.
using System.Globalization;

namespace GMap.NET
{
	public struct PointLatLng
	{
		public static readonly PointLatLng Empty = new PointLatLng();

		public PointLatLng(double lat, double lng)
		{
			Lat = lat;
			Lng = lng;
		}

		public double Lat { get; set; }

		public double Lng { get; set; }

		public bool IsEmpty => Lat == 0 && Lng == 0;

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", Lat, Lng);
		}
	}

	public enum AccessMode
	{
		ServerOnly,
		ServerAndCache,
		CacheOnly
	}

	/// <summary>Map manager settings; only the access mode is kept.</summary>
	public class GMaps
	{
		public static readonly GMaps Instance = new GMaps();

		public AccessMode Mode { get; set; }
	}
}

namespace GMap.NET.MapProviders
{
	public class GMapProvider
	{
		internal GMapProvider(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public static class GMapProviders
	{
		public static readonly GMapProvider EmptyProvider = new GMapProvider("None");

		public static readonly GMapProvider GoogleMap = new GMapProvider("GoogleMap");
	}
}
