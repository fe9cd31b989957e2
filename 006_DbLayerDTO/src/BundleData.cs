/*
 * Plain data holder for one bundle: public fields carry its identifiers, flags, duration and an
 * optional client id, and ToString renders part of them as Russian-labelled text.
 */
using System;


namespace DbLayer.DTO
{
    public class BundleData
    {
        public Guid BundleID;
        public string Name;
        public bool Shuffle;
        public bool Video;
        public bool Archived;
        public bool IsReel;
        public Guid BasePlaylistID;
        public Guid BaseBundleID;
        public TimeSpan Duration;
        public bool Public;
        public bool Shared;
        public Guid? ClientId;

        public override string ToString()
        {
            // Flags print as Russian yes/no words; the identifiers and ClientId are left out.
            return String.Format("имя:{0},продолжительность:{1},перемешивание:{2},видео:{3},архив:{4},ролик:{5},публичный:{6},общий:{7}",
                Name, Duration, Shuffle ? "да" : "нет", Video ? "да" : "нет", Archived ? "да" : "нет", IsReel ? "да" : "нет", Public ? "да" : "нет", Shared ? "да" : "нет");
        }
    }
}
