/*
 * Loads one player's schedule from the database as timesheet items, each carrying its playlist's
 * reels. LoadReels builds a dictionary from PlaylistID to that playlist's reels, and LoadTimesheet
 * looks up each playlist entry in it. So LoadReels runs first and its result is passed to
 * LoadTimesheet. Each reel list is shared by reference, not copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLayer.Interface;

namespace Playlist.Data
{
    public static class TimesheetLoader
    {
        public static Dictionary<Guid, List<TimesheetReelItem>> LoadReels(
            IDatabase db, Guid playerID)
        {
            var reels = new Dictionary<Guid, List<TimesheetReelItem>>();
            var dbReels = db.PlaylistExt.GetReelsByPlayer(playerID).ToList();

            // Sorting before grouping keeps each playlist's list in Skip, then StartSkip order,
            // because later reels are only appended.
            foreach (var r in dbReels.OrderBy(r => r.Skip).ThenBy(r => r.StartSkip))
            {
                // DesignData is the bundle's first design, or null if it has none. Each reel makes
                // its own design query.
                var timesheetReel = new TimesheetReelItem
                {
                    PlaylistReelRecordID = r.PlaylistReelRecordID,
                    PlaylistID = r.PlaylistID,
                    BundleID = r.BundleID,
                    Skip = r.Skip,
                    StartSkip = r.StartSkip,
                    Name = r.Name,
                    DesignData = db.Designs.GetDesignsByBundle(r.BundleID).FirstOrDefault(),
                };

                // The first reel of a playlist creates its list, and later reels with the same
                // PlaylistID are appended to it.
                if (reels.ContainsKey(timesheetReel.PlaylistID))
                {
                    reels[timesheetReel.PlaylistID].Add(timesheetReel);
                }
                else
                {
                    reels[timesheetReel.PlaylistID] = new List<TimesheetReelItem>
                    {
                        timesheetReel
                    };
                }
            }

            return reels;
        }

        public static IList<TimesheetItem> LoadTimesheet(
            IDatabase db, Guid playerID, IDictionary<Guid, List<TimesheetReelItem>> reels)
        {
            var timesheet = new List<TimesheetItem>();
            // Entries with Percent of zero or less are left out. The rest are ordered by Start,
            // then StartTimeS.
            var records =
                db.PlaylistExt.GetPlaylistByPlayer(playerID).Where(p => p.Percent > 0).OrderBy(p => p.Start)
                    .ThenBy(p => p.StartTimeS);

            foreach (var r in records)
            {
                // Reels refers to the dictionary's own list object. A playlist without reels gets
                // a new empty list, so Reels is never null.
                var program = new TimesheetItem
                {
                    PlaylistID = r.PlaylistID,
                    PlayerID = r.PlayerID,
                    BundleID = r.BundleID,
                    Start = r.Start,
                    End = r.End,
                    StartTimeS = r.StartTimeS,
                    EndTimeS = r.EndTimeS,
                    Shuffle = r.Shuffle,
                    Name = r.Name,
                    Video = r.Video,
                    Duration = r.Duration,
                    WeekDays = r.WeekDays,
                    Percent = r.Percent,
                    Reels = reels.ContainsKey(r.PlaylistID) ? reels[r.PlaylistID] : new List<TimesheetReelItem>()
                };

                timesheet.Add(program);
            }

            return timesheet;
        }
    }
}
