/*
 * Pairs a TrackInfo with an integer Count for reporting and exposes the track's metadata through
 * read-only pass-through properties. Count can be changed after construction, while the wrapped
 * track is fixed. The accompanying comparer uses only Title and Artist in both Equals and
 * GetHashCode. Rows for the same title and artist are therefore treated as duplicates by it,
 * whatever their counts or other metadata.
 */
using System;
using System.Collections.Generic;
using MediaBase.Core.Entities;

namespace TrackInfoExCore
{
    public class TrackInfoReportDecorator
    {
        /// <summary>
        /// Readonly, and every metadata getter dereferences it without a null check, so it must be
        /// non-null whenever those getters are read.
        /// </summary>
        private readonly TrackInfo _track;
        public int Count { get; set; }

        public string Album
        {
            get { return _track.Album; }
        }

        public string Artist
        {
            get { return _track.Artist; }
        }

        public int? BeatsPerMinute
        {
            get { return _track.BeatsPerMinute; }
        }

        public string Compositor
        {
            get { return _track.Compositor; }
        }

        public DateTime DateAdded
        {
            get { return _track.DateAdded; }
        }

        /// <summary>
        /// Stays nullable here, unlike the commander wrapper, which turns a missing duration into
        /// zero.
        /// </summary>
        public TimeSpan? Duration
        {
            get { return _track.Duration; }
        }

        public string FileName
        {
            get { return _track.FileName; }
        }

        public string FileSource
        {
            get { return _track.FileSource; }
        }

        public string Genre
        {
            get { return _track.Genre; }
        }

        public Guid Id
        {
            get { return _track.Id; }
        }

        public string License
        {
            get { return _track.License; }
        }

        public string Md5
        {
            get { return _track.Md5; }
        }

        public string Mood
        {
            get { return _track.Mood; }
        }

        public string Remixer
        {
            get { return _track.Remixer; }
        }

        public IEnumerable<string> Tags
        {
            get { return _track.Tags; }
        }

        public string Tempo
        {
            get { return _track.Tempo; }
        }

        public string Title
        {
            get { return _track.Title; }
        }

        public string TypeOfVocal
        {
            get { return _track.TypeOfVocal; }
        }

        public int? Year
        {
            get { return _track.Year; }
        }

        public TrackInfoReportDecorator(TrackInfo track, int count)
        {
            _track = track;
            Count = count;
        }

        private TrackInfoReportDecorator()
        {
            _track = null;
            Count = 0;
        }
    }

    public class TrackInfoReportTitleArtistDecoratorComparer : IEqualityComparer<TrackInfoReportDecorator>
    {
        public bool Equals(TrackInfoReportDecorator x, TrackInfoReportDecorator y)
        {
            // Returns false even when both arguments are null, because there is no reference check
            // first.
            if (x == null || y == null)
            {
                return false;
            }
            // Ordinal, case-sensitive comparison; a null Title or Artist matches only null.
            return string.Equals(x.Title, y.Title) && string.Equals(x.Artist, y.Artist);
        }

        public int GetHashCode(TrackInfoReportDecorator obj)
        {
            if (obj != null)
            {
                // The anonymous type hashes Title and Artist with default string equality, which
                // matches Equals. For example, two rows titled "Intro" by the same artist get the
                // same hash whatever their Count.
                return new { obj.Title, obj.Artist }.GetHashCode();
            }
            // A null input hashes to 0.
            return 0;
        }
    }
}
