using System;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Tree of tracks with a visible subset, plus the frame span the items cover. Implemented by
    /// both Timeline and Track.
    /// </summary>
    public interface ITrackController
    {
        int  VisibleTracksCount { get; }
        uint FirstFrame         { get; }
        uint LastFrame          { get; }

        IEnumerable<Track>     AllTracks     { get; }
        IEnumerable<Track>     Tracks        { get; }
        IEnumerable<TrackItem> Items         { get; }
        IEnumerable<TrackItem> SelectedItems { get; }

        event Action<Track> TrackAdded;
        event Action<Track> TrackRemoved;
        event Action<Track> TrackExpanded;
        event Action<Track> TrackCollapsed;
    }

    /// <summary>
    /// Items on a track, kept apart as unselected and selected.
    /// </summary>
    public interface ITrackItemController
    {
        TrackItem[] AllItems      { get; }
        TrackItem[] Items         { get; }
        TrackItem[] SelectedItems { get; }

        event Action<TrackItem> ItemAdded;
        event Action<TrackItem> ItemRemoved; 

        /// <summary>
        /// Carries the item with its new and old frame.
        /// </summary>
        event Action<TrackItemEvent<uint>> ItemChanged;
        event Action<TrackItemEvent<bool>> ItemSelectionChanged;
    }
}
