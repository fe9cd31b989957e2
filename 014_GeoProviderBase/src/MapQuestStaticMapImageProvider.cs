/*
 * Downloads a 700 by 700 MapQuest static map for a location into the temp directory and returns
 * the image path. Each call builds a new request that carries the current UseOSM flag, then
 * downloads through one shared WebClient under a lock.
 */
using System;
using System.Net;
using System.Text;
using Geocoding;

namespace GeoProviderBase
{
    public sealed class MapQuestStaticMapImageProvider
    {
        private readonly string _key;
        public bool UseOSM { get { return useOSM; } set { useOSM = value; } }
        private readonly WebClient _downloader = new WebClient { Encoding = Encoding.UTF8 };

        /// <summary>
        /// volatile so a change made on one thread is seen by GetStaticMapImage running on another.
        /// </summary>
        private volatile bool useOSM = true;
        public MapQuestStaticMapImageProvider(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key can not be null or blank");
            }
            _key = key;

        }

        /// <summary>
        /// Returns path to downloaded image
        /// </summary>
        /// <param name="location"></param>
        /// <param name="zoomLevel"></param>
        /// <param name="customMarkerUrl"></param>
        /// <returns></returns>
        public string GetStaticMapImage(Location location, int zoomLevel = 15, string customMarkerUrl = null)
        {
            var mapQuestRequest = new MapQuestStaticMapRequest(_key, location, zoomLevel, customMarkerUrl, 700, 700)
            {
                UseOSM = useOSM
            };

            // GetTempFileName creates an empty file and returns its full path; combining an
            // absolute path with the temp directory yields that same path, so for tmpA.tmp the
            // image lands at tmpA.tmp.jpg beside it.
            var tempFile = System.IO.Path.GetTempFileName();
            var destImgPath = System.IO.Path.Combine(
                              System.IO.Path.GetTempPath(),
                              tempFile) + ".jpg";

            try
            {
                // WebClient does not support concurrent operations, so downloads are serialized on
                // the instance.
                lock (_downloader)
                {
                    _downloader.DownloadFile(mapQuestRequest.RequestUri, destImgPath);
                }
            }
            finally
            {
                // The placeholder is removed even when the download throws; the .jpg file is left
                // for the caller.
                System.IO.File.Delete(tempFile);
            }

            return destImgPath;
        }
    }
}
