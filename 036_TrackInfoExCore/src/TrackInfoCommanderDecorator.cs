/*
 * Wraps a TrackInfo with mutable status flags (Broken, Checked, WasDeleted) and an action
 * timestamp. The track's metadata is exposed through read-only pass-through properties. The flags
 * and the date live on the wrapper, not on the track, so one TrackInfo can sit in several wrappers
 * with different states. Each metadata getter reads the wrapped track when it is accessed, so
 * later changes to the track show through.
 */
using System;
using System.Collections.Generic;
using MediaBase.Core.Entities;
namespace TrackInfoExCore
{
    public class TrackInfoCommanderDecorator
    {
        /// <summary>
        /// Assigned only in the constructors, so the wrapped track stays fixed for the wrapper's
        /// lifetime while the flags and date remain settable.
        /// </summary>
        public TrackInfo Track { get; private set; }
        public bool Broken { get; set; }
        public bool Checked { get; set; }
        public bool WasDeleted { get; set; }
        public DateTime ActionDate { get; set; }

        #region TrackInfoFields
        /// <summary>
        /// The getters in this region read Track with no null check, so Track must be non-null
        /// whenever any of them is read.
        /// </summary>
        public string Album
        {
            get { return Track.Album; }
        }

        public string Artist
        {
            get { return Track.Artist; }
        }

        public int? BeatsPerMinute
        {
            get { return Track.BeatsPerMinute; }
        }

        public string Compositor
        {
            get { return Track.Compositor; }
        }

        public DateTime DateAdded
        {
            get { return Track.DateAdded; }
        }

        public TimeSpan Duration
        {
            // Turns a missing duration into zero, so callers get a non-null TimeSpan even when the
            // track has no length.
            get { return Track.Duration ?? TimeSpan.Zero; }
        }

        public string FileName
        {
            get { return Track.FileName; }
        }

        public string FileSource
        {
            get { return Track.FileSource; }
        }

        public string Genre
        {
            get { return Track.Genre; }
        }

        public Guid Id
        {
            get { return Track.Id; }
        }

        public string License
        {
            get { return Track.License; }
        }

        public string Md5
        {
            get { return Track.Md5; }
        }

        public string Mood
        {
            get { return Track.Mood; }
        }

        public string Remixer
        {
            get { return Track.Remixer; }
        }

        public IEnumerable<string> Tags
        {
            get { return Track.Tags; }
        }

        public string Tempo
        {
            get { return Track.Tempo; }
        }

        public string Title
        {
            get { return Track.Title; }
        }

        public string TypeOfVocal
        {
            get { return Track.TypeOfVocal; }
        }

        public int? Year
        {
            get { return Track.Year; }
        }

        public string Tonality
        {
            get { return Track.Tonality; }

        }

        public string Language
        {
            get { return Track.Language; }
            
        }
        #endregion

        /// <summary>
        /// When actionDate is omitted it takes the default DateTime value (DateTime.MinValue), not
        /// the current time. All three flags start false.
        /// </summary>
        public TrackInfoCommanderDecorator(TrackInfo track, DateTime actionDate = new DateTime())
        {
            Track = track;
            ActionDate = actionDate;
            Checked = false;
            WasDeleted = false;

            Broken = false;
        }

        private TrackInfoCommanderDecorator()
        {
            Track = null;
            // Unlike the public constructor, this one stamps the current local time. WasDeleted is
            // not assigned here and keeps its default of false.
            ActionDate = DateTime.Now;
            Checked = false;
            Broken = false;
        }
    }
   
}
