/*
 * Contract for adding and removing tracks and for expanding or collapsing them, with an event
 * declared for each of these actions.
 */
using System;

namespace GARTATRO.RuntimeEditor{

    public interface ITrackController{
        event Action<Track> TrackAdded;
        event Action<Track> TrackRemoved;
        event Action<Track> TrackExpanded;
        event Action<Track> TrackCollapsed;

        bool AddTrack(Track p_track);
        bool RemoveTrack(Track p_track);

        void Expand();
        void Collapse();
    }
}
