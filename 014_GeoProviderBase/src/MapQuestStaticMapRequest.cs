/*
 * Builds the absolute GET URL for a MapQuest static map image from a key, a center location, a
 * zoom level, an image size and a marker. RequestUri reads BaseRequestPath, which UseOSM switches
 * between two hosts, appends the query parameters in a fixed order and ends with the marker text
 * from Pois. Coordinates are written with the invariant culture so the decimal separator stays a
 * dot whatever the thread culture. The constructors store key and zoom directly, so only the Key
 * and ZoomLevel setters validate or clamp.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Text;
using Geocoding;

namespace GeoProviderBase
{
    /// <summary>
    /// Class for representation full URL to MapQuest static map image
    /// </summary>
    public sealed class MapQuestStaticMapRequest
    {
        /// <summary>
        /// Inclusive range enforced by the ZoomLevel setter.
        /// </summary>
        private const int ZoomLevelLowBound = 1;
        private const int ZoomLevelHightBound = 18;

        // marker shift relative center (img center) in pixels  
        private const int MarkerShiftX = -40;
        private const int MarkerShiftY = -40;

        private const string MapType = "map";
        private const string MapImageType = "jpeg";

        /// <summary>
        /// Constant true exposed through ShowMarker; Pois emits a marker in every case regardless
        /// of it.
        /// </summary>
        private const bool _showMarker = true;

        private readonly string _customMapMarkerUrl;
        private string _key;

        private readonly Location _location;

        /// <summary>
        /// 512 stays only when the two-argument constructor is used; the other constructor
        /// overwrites both sizes, with 700 by default.
        /// </summary>
        private readonly int _mapImageSizeX = 512;

        private readonly int _mapImageSizeY = 512;

        private int _zoomLevel = 15;

        /// <summary>
        /// A non-empty custom marker URL gives an xis icon anchored at the center; otherwise a pois
        /// point is used, e.g. 42.5, -71.25 gives pois=1,42.5,-71.25,-40,-40.
        /// </summary>
        private string Pois
        {
            get
            {
                // https://www.mapquestapi.com/staticmap/v4/getmap?key=YOUR_API_KEY
                // &center=42.342885,-71.086074
                // &zoom=18&size=700,700
                // &type=traffic
                // &imagetype=jpg
                // &xis=http%3A%2F%2Fdevelopers.mapquest.com%2Fcontent%2Fstaticmap%2Faed_icon.gif,1,c,42.342885,-71.086074,-40,-40

                if (!string.IsNullOrEmpty(_customMapMarkerUrl))
                {
                    // create marker, based on image URL   
                    return
                        string.Format("xis={0},1,c,{1},{2},{3},{4}", _customMapMarkerUrl,
                            _location.Latitude.ToString(CultureInfo.InvariantCulture),
                            _location.Longitude.ToString(CultureInfo.InvariantCulture),
                            MarkerShiftX,
                            MarkerShiftY);
                }
                // create common point marker
                return
                    string.Format("pois=1,{0},{1},{2},{3}",
                        _location.Latitude.ToString(CultureInfo.InvariantCulture),
                        _location.Longitude.ToString(CultureInfo.InvariantCulture),
                        MarkerShiftX,
                        MarkerShiftY);
            }
        }

        /// <summary>
        /// UseOSM chooses the open host. The path and query layout are the same for both hosts.
        /// The appSettings MapQuestOpenStaticMapUrl and MapQuestStaticMapUrl replace the hosts.
        /// </summary>
        private string BaseRequestPath
        {
            get
            {
                if (UseOSM)
                {
                    // A missing appSetting falls back to the built-in host through the ??
                    // operator.
                    return ConfigurationManager.AppSettings["MapQuestOpenStaticMapUrl"] ?? "http://open.mapquestapi.com/staticmap/v4/getmap";
                }
                else
                {
                    return ConfigurationManager.AppSettings["MapQuestStaticMapUrl"] ?? "http://www.mapquestapi.com/staticmap/v4/getmap";
                }
            }
        }

        public string Key
        {
            get { return _key; }
            set
            {
                // Rejects null, empty or whitespace; the constructors do not pass through this
                // check.
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentException("An application key is required for MapQuest");
                }
                _key = value;
            }
        }

        /// <summary>
        /// Value is used to choose OSM map data source over MapQuest proprietary one
        /// </summary>
        public bool UseOSM { get; set; }

        /// <summary>
        /// Zoom level of requested map
        /// </summary>
        public int ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                // Out-of-range values are clamped: 0 becomes 1, 25 becomes 18, and 10 stays 10.
                _zoomLevel = value;
                if (value < ZoomLevelLowBound)
                {
                    _zoomLevel = ZoomLevelLowBound;
                }
                if (value > ZoomLevelHightBound)
                {
                    _zoomLevel = ZoomLevelHightBound;
                }
            }
        }

        /// <summary>
        /// Returns full request path
        /// </summary>
        public Uri RequestUri
        {
            get
            {
                var sbUrl = new StringBuilder(BaseRequestPath);
                sbUrl.Append("?");
                // Every parameter ends with & so Pois, appended last, closes the query without a
                // trailing separator.
                sbUrl.AppendFormat("key={0}&", Key);

                sbUrl.AppendFormat("center={0},{1}&", _location.Latitude.ToString(CultureInfo.InvariantCulture),
                    _location.Longitude.ToString(CultureInfo.InvariantCulture));
                sbUrl.AppendFormat("zoom={0}&", _zoomLevel);
                sbUrl.AppendFormat("size={0},{1}&", _mapImageSizeX, _mapImageSizeY);
                sbUrl.AppendFormat("type={0}&", MapType);
                sbUrl.AppendFormat("imagetype={0}&", MapImageType);
                sbUrl.Append(Pois);

                // Throws UriFormatException if a configured base path is not an absolute URI.
                return new Uri(sbUrl.ToString());
            }
        }

        public static bool ShowMarker
        {
            get { return _showMarker; }
        }

        /// <summary>
        /// Leaves zoom at 15, size at 512 by 512 and no custom marker; a call with just a key and a
        /// location resolves to this overload rather than the one with optional parameters.
        /// </summary>
        public MapQuestStaticMapRequest(string key, Location location)
        {
            _key = key;
            _location = location;
        }

        public MapQuestStaticMapRequest(string key, Location location, int zoomLevel = 15,
            string customMapMarker = null, int imgSizeX = 700, int imgSizeY = 700)
            : this(key, location)
        {
            // Written to the field directly, so a zoom outside 1 to 18 is sent unclamped.
            _zoomLevel = zoomLevel;
            _mapImageSizeX = imgSizeX;
            _mapImageSizeY = imgSizeY;
            _customMapMarkerUrl = customMapMarker;
        }
    }
}
