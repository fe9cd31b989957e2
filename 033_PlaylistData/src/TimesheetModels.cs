/*
 * Extends the playlist and reel records with what a timesheet needs: a reel's design and its
 * length, and a program's reel list. SameProgram checks whether two items schedule the same
 * program. It compares the schedule fields first, then the reels in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using DbLayer.Interface;

namespace Playlist.Data
{
    public class TimesheetReelItem : PlaylistReelData
    {
        public DesignData DesignData;

        /// <summary>
        /// Reads DesignData.DurationMs, so DesignData must be set. For example, 1500 ms gives 1.5
        /// seconds.
        /// </summary>
        public TimeSpan Duration => TimeSpan.FromMilliseconds(DesignData.DurationMs);
    }

    public class TimesheetItem : PlaylistData
    {
        public List<TimesheetReelItem> Reels;

        public TimesheetItem() {}

        public TimesheetItem(TimesheetItem source) : base(source)
        {
            // The copy shares the source's Reels list, so adding a reel to one also adds it to the
            // other.
            Reels = source.Reels;
        }

        public bool SameProgram(TimesheetItem b)
        {
            return SameProgram(this, b);
        }

        public static bool SameProgram(TimesheetItem a, TimesheetItem b)
        {
            // Name, PlaylistID, Shuffle, Video, Duration and WeekDays are not compared.
            var same = a.BundleID == b.BundleID &&
                       a.Start == b.Start &&
                       a.End == b.End &&
                       a.StartTimeS == b.StartTimeS &&
                       a.EndTimeS == b.EndTimeS &&
                       a.Percent == b.Percent &&
                       a.PlayerID == b.PlayerID;

            // Checking the counts first keeps b.Reels[i] in range in the loop below. Both Reels
            // lists must be non-null.
            if (!same || a.Reels.Count != b.Reels.Count)
                return false;

            for (var i = 0; i < a.Reels.Count; ++i)
            {
                var ar = a.Reels[i];
                var br = b.Reels[i];

                // Reels are matched by position, so the same reels in a different order count as
                // different. Reel Name and DesignData are ignored.
                same = same &&
                       ar.BundleID == br.BundleID &&
                       ar.Skip == br.Skip &&
                       ar.StartSkip == br.StartSkip;
            }

            return same;
        }
    }
}
