/*
 * Contract for managing a track's items, addressed by frame: lookup, adding and removing, moving
 * an item forward or backward by a frame delta, and selection. Item-change and selection-change
 * events carry old and new values, as uint and bool.
 */
using System;

namespace GARTATRO.RuntimeEditor{

    public partial interface ITrackItemController{
        event Action<TrackItem> ItemAdded;
        event Action<TrackItem> ItemRemoved;
        event Action<TrackItemEvent<uint>> ItemChanged;
        event Action<TrackItemEvent<bool>> ItemSelectionChanged;

        bool HasItem(uint p_frame);
        bool IsSelected(uint p_frame);

        TrackItem GetItem(uint p_frame);
        TrackItem GetSelectedItem(uint p_frame);

        bool AddItem(TrackItem p_item);
        bool RemoveItem(TrackItem p_item);
        bool RemoveAnyItem(TrackItem p_item);

        bool MoveForward(TrackItem p_track, uint p_delta);
        bool MoveBackward(TrackItem p_track, uint p_delta);

        bool SelectItem(TrackItem p_item);
        bool DeselectItem(TrackItem p_item);
        void ClearSelection();
    }
}
