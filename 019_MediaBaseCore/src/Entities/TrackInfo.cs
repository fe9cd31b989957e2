/*
 * Holds one track's or video's tag metadata and file facts as a serializable record whose identity
 * is its Id alone. The constructor gives each instance a fresh Guid, and Equals, GetHashCode, ==
 * and != all compare only that Id, so two objects with the same Id count as the same track
 * whatever their other fields hold.
 */
namespace MediaBase.Core.Entities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, and every property
    /// here is marked.
    /// </summary>
    [DataContract]
    [TypeConverter(typeof(CustomTypeToJsonConverter))]
    public class TrackInfo
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Artist { get; set; }

        [DataMember]
        public string Compositor { get; set; }

        [DataMember]
        public string Remixer { get; set; }

        [DataMember]
        public string Album { get; set; }

        [DataMember]
        public string RecordLabel { get; set; }

        [DataMember]
        public int? Year { get; set; }

        [DataMember]
        public string Genre { get; set; }

        [DataMember]
        public string Mood { get; set; }

        [DataMember]
        public string Tempo { get; set; }

        [DataMember]
        public IEnumerable<string> Tags { get; set; }

        [DataMember]
        public string License { get; set; }

        [DataMember]
        public string TypeOfVocal { get; set; }

        [DataMember]
        public string FileSource { get; set; }

        [DataMember]
        public int? BeatsPerMinute { get; set; }

        [DataMember]
        public TimeSpan? Duration { get; set; }

        [DataMember]
        public DateTime DateAdded { get; set; }

        [DataMember]
        public string Md5 { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public bool IsVideo { get; set; }

        [DataMember]
        public string Tonality { get; set; }

        [DataMember]
        public string Language { get; set; }

        public TrackInfo()
        {
            // Two separately constructed tracks never compare equal, since each gets its own Guid
            // unless Id is later overwritten.
            this.Id = Guid.NewGuid();
        }

        private bool Equals(TrackInfo other)
        {
            return this.Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            // Because obj is typed object, this is a reference comparison, not the overloaded
            // operator below.
            if (this == obj)
            {
                return true;
            }

            return obj is TrackInfo && this.Equals((TrackInfo)obj);
        }

        public override int GetHashCode()
        {
            // The hash follows Id, so Id must not change while the track is a key in a hash set or
            // dictionary.
            return this.Id.GetHashCode();
        }

        public static bool operator ==(TrackInfo left, TrackInfo right)
        {
            // This resolves to the static object.Equals, which treats two nulls as equal and null
            // against an instance as unequal, and otherwise calls the Id-based override.
            return Equals(left, right);
        }

        public static bool operator !=(TrackInfo left, TrackInfo right)
        {
            return !Equals(left, right);
        }
    }
}
