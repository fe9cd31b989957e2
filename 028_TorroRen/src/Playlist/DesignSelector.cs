/*
 * Chooses the next design to play from a bundle, remembering per bundle the last design returned
 * so that successive Select calls step through the available designs in BundleOrder and wrap
 * around. A bundle with no record is entered at the Seek offset instead, and the designs that end
 * by then count as played.
 */
using System;
using System.Linq;
using TorroRen.Logging;
using System.Collections.Generic;
using Agatha.Common;
using Agatha.IoC;
using TorroRen.Common;

namespace TorroRen.Playlist
{
    public class DesignSelector : IDesignSelector
    {
        #region ILogger

        private static readonly ILogger logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        private Guid ZoneID { get; set; }

        /// <summary>
        /// Maps a bundle ID to the ID of the design last played from it.
        /// </summary>
        private Dictionary<Guid, Guid> playrank = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Offset in seconds, read only for a bundle with no record.
        /// </summary>
        public int Seek { get; set; }

        public DesignSelector(Guid zoneId)
        {
            ZoneID = zoneId;
        }

        public IDesign Select(IEnumerable<IDesign> bundle)
        {
            return NextBundleDesign(bundle);
        }

        private IDesign NextBundleDesign(IEnumerable<IDesign> bundle)
        {
            // Only available designs are kept, sorted by BundleOrder; if none are left, the result
            // is null.
            var availableDesigns = bundle.Where(d => ((Design)d).Available()).OrderBy(d => d.BundleOrder);

            if (!availableDesigns.Any())
            {
                return null;
            }

            // The bundle ID is read from the first design passed in, whether it is available or
            // not.
            var bundleId = bundle.First().BundleID;
            var nextDesign = CalculateNextDesign(bundleId, availableDesigns);

            BundleDesignPlayed(bundleId, nextDesign.DesignID);

            return nextDesign;
        }

        private void BundleDesignPlayed(Guid bundleId, Guid designId)
        {
            if (playrank.ContainsKey(bundleId))
            {
                playrank[bundleId] = designId;
            }
            else
            {
                playrank.Add(bundleId, designId);
            }
        }

        protected virtual IDesign CalculateNextDesign(Guid bundleId, IEnumerable<IDesign> availableDesigns)
        {
            Guid? lastRankedDesign = null;

            if (playrank.ContainsKey(bundleId))
            {
                lastRankedDesign = playrank[bundleId];
            }
            else
            {
                int startTime = 0;
                int seek = 0;
                
                int bundleDurationSeconds = availableDesigns.Sum(d => d.DurationMs) / 1000;

                if (bundleDurationSeconds > 0)
                {
                    seek = Seek % bundleDurationSeconds;

                    logger.DebugFormat("search for needed design at {0} s (normalized on {1} s)", seek, bundleDurationSeconds);

                    // Each design that ends at or before seek counts as played, and the loop stops
                    // at the design still running at seek. For durations of 10, 20 and 30 s and a
                    // Seek of 75, seek is 15: the first design ends at 10 and is marked, and the
                    // second ends at 30 and stops the loop, so the second is picked.
                    foreach (IDesign design in availableDesigns)
                    {
                        startTime += design.DurationMs / 1000;

                        if (startTime <= seek)
                        {
                            lastRankedDesign = design.DesignID;
                            // mark played and move on
                            BundleDesignPlayed(bundleId, design.DesignID);
                        }
                        else
                        {
                            logger.DebugFormat("found on {0} s", startTime - (design.DurationMs / 1000));
                            break;
                        }
                    }
                }
            }

            // If there is no last design, or it is not available, next stays -1, so the first
            // design whose BundleOrder is above -1 wins.
            int next = -1;

            foreach (IDesign design in availableDesigns)
            {
                if (design.DesignID == (lastRankedDesign ?? Guid.Empty)) 
                {
                    next = design.BundleOrder;
                    break;
                }
            }
            
            IDesign nextDesign = availableDesigns.Where(d => d.BundleOrder > next).FirstOrDefault();

            // After the last design in order, playback wraps to the first.
            if (nextDesign == null) 
            {
                nextDesign = availableDesigns.First();
            }

            return nextDesign;
        }
    }
}
