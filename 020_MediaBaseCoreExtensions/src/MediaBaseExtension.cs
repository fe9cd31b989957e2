/*
 * Merges one set of media search filters into another, field by field. Each text field is copied
 * from the source only when it is non-null and non-empty, and each nullable bound only when it has
 * a value. Fields the source leaves unset keep the target's current value, so the source overlays
 * the target and can never clear it.
 */
using MediaBase.Core.Entities;

namespace MediaBase.Core.Extensions
{
    public static class MediaBaseExtension
    {
        /// <summary>
        /// Mutates filterTo in place and returns nothing. A null filterFrom throws
        /// NullReferenceException at the first property read. A null filterTo throws only once some
        /// source field is set.
        /// </summary>
        public static void SyncFilterCriteria(this FilterCriteria filterTo, FilterCriteria filterFrom)
        {
            // An empty string counts as unset. For example, with target Album "A" and Genre "Rock"
            // and source Album "" and Genre "Jazz", the result is Album "A" and Genre "Jazz".
            if (!string.IsNullOrEmpty(filterFrom.Album))
            {
                filterTo.Album = filterFrom.Album;
            }

            if (!string.IsNullOrEmpty(filterFrom.Artist))
            {
                filterTo.Artist = filterFrom.Artist;
            }

            if (!string.IsNullOrEmpty(filterFrom.Title))
            {
                filterTo.Title = filterFrom.Title;
            }

            if (!string.IsNullOrEmpty(filterFrom.Compositor))
            {
                filterTo.Compositor = filterFrom.Compositor;
            }

            if (!string.IsNullOrEmpty(filterFrom.Remixer))
            {
                filterTo.Remixer = filterFrom.Remixer;
            }

            if (!string.IsNullOrEmpty(filterFrom.Genre))
            {
                filterTo.Genre = filterFrom.Genre;
            }

            if (!string.IsNullOrEmpty(filterFrom.Mood))
            {
                filterTo.Mood = filterFrom.Mood;
            }

            if (!string.IsNullOrEmpty(filterFrom.Tempo))
            {
                filterTo.Tempo = filterFrom.Tempo;
            }

            if (!string.IsNullOrEmpty(filterFrom.License))
            {
                filterTo.License = filterFrom.License;
            }

            if (!string.IsNullOrEmpty(filterFrom.TypeOfVocal))
            {
                filterTo.TypeOfVocal = filterFrom.TypeOfVocal;
            }

            if (!string.IsNullOrEmpty(filterFrom.FileSource))
            {
                filterTo.FileSource = filterFrom.FileSource;
            }

            if (!string.IsNullOrEmpty(filterFrom.Tag))
            {
                filterTo.Tag = filterFrom.Tag;
            }

            if (!string.IsNullOrEmpty(filterFrom.Artist))
            {
                filterTo.Artist = filterFrom.Artist;
            }

            // Begin and end bounds are copied independently, with no check on their order. For
            // example, target 100–140 merged with source Begin 120 and End null gives 120–140.
            if (filterFrom.BeginBeatsPerMinute.HasValue)
            {
                filterTo.BeginBeatsPerMinute = filterFrom.BeginBeatsPerMinute;
            }

            if (filterFrom.EndBeatsPerMinute.HasValue)
            {
                filterTo.EndBeatsPerMinute = filterFrom.EndBeatsPerMinute;
            }

            if (filterFrom.BeginYear.HasValue)
            {
                filterTo.BeginYear = filterFrom.BeginYear;
            }

            if (filterFrom.EndYear.HasValue)
            {
                filterTo.EndYear = filterFrom.EndYear;
            }

            if (filterFrom.BeginAddDate.HasValue)
            {
                filterTo.BeginAddDate = filterFrom.BeginAddDate;
            }

            // Tonality and Language follow the same non-empty rule as the text fields above.
            if (!string.IsNullOrEmpty(filterFrom.Tonality))
            {
                filterTo.Tonality = filterFrom.Tonality;
            }

            if (!string.IsNullOrEmpty(filterFrom.Language))
            {
                filterTo.Language = filterFrom.Language;
            }
        }
    }
}
