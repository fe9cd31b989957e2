/*
 * Defines equality for commander wrappers as matching Checked, Broken and WasDeleted flags plus
 * equal wrapped tracks. ActionDate plays no part, so wrappers that differ only in their date
 * compare equal.
 */
using System.Collections.Generic;

namespace TrackInfoExCore
{
    public class TrackInfoCommanderDecoratorComparer : IEqualityComparer<TrackInfoCommanderDecorator>
    {
        public bool Equals(TrackInfoCommanderDecorator x, TrackInfoCommanderDecorator y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) return false;
            return x.Checked == y.Checked && 
                x.Broken == y.Broken && 
                x.WasDeleted == y.WasDeleted && 
                x.Track.Equals(y.Track);
        }

        public int GetHashCode(TrackInfoCommanderDecorator trackInfoCommanderDecorator)
        {
            // A null track contributes 0, then the three flag hashes and the track hash are
            // combined with XOR.
            var hashTrackInfoEx = (trackInfoCommanderDecorator.Track == null ? 0 : trackInfoCommanderDecorator.Track.GetHashCode());
            return trackInfoCommanderDecorator.Checked.GetHashCode() ^ 
                trackInfoCommanderDecorator.Broken.GetHashCode() ^ 
                trackInfoCommanderDecorator.WasDeleted.GetHashCode() ^ 
                hashTrackInfoEx;
        }
    }
}
