/*
 * A node in a tree of tracks that stores its items in two maps keyed by frame: unselected items
 * and selected items. The add and move checks look at both maps, keeping one item per frame across
 * the pair. Selecting moves an item to the second map and deselecting moves it back, while moves
 * re-key it in whichever map holds it. Changes raise events that a Timeline subscribes to. Expand
 * and Collapse flip only the direct children's flags, without VisibilityChanged, and then announce
 * themselves once.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public abstract class Track : ITrackController, ITrackItemController
    {
        //====================================
        // Private Members
        //====================================
        protected bool                                          m_isVisible;
        /// <summary>
        /// Direct children only; deeper tracks hang off each child.
        /// </summary>
        protected readonly List<Track>                          m_children;
        /// <summary>
        /// Unselected items keyed by frame. Track visibility does not affect this map, and an item
        /// sits either here or in m_selectedItems.
        /// </summary>
        protected readonly Dictionary<uint, TrackItem>          m_visibleItems;
        protected readonly Dictionary<uint, TrackItem>          m_selectedItems;
        public E_SwimlineType                                   m_type;
        //====================================
        // ITrackController Members
        //====================================
        public event Action<Track> VisibilityChanged;

        public event Action<Track> TrackAdded;
        public event Action<Track> TrackRemoved;
        public event Action<Track> TrackExpanded;
        public event Action<Track> TrackCollapsed;
        public event Action<TrackItem> ItemAdded;
        public event Action<TrackItem> ItemRemoved;
        public event Action<TrackItemEvent<uint>> ItemChanged;
        public event Action<TrackItemEvent<bool>> ItemSelectionChanged;
        //====================================
        // Public Members
        //====================================
        public uint Index
        {
            // Position in the owning Timeline's depth-first list of every track, written on each
            // row rebuild.
            get ;
            set ;

        }

        public int VisibleIndex
        {
            // Row among visible tracks at the last rebuild, or -1 if the track was hidden then.
            get ;
            set ;

        }

        public TrackItem[] AllItems
        {
            // Both maps merged and sorted by frame into a new array, so editing the array changes
            // nothing here.
            get { return m_visibleItems.Values.Union(m_selectedItems.Values).OrderBy(p_item => p_item.Frame).ToArray(); }
        }

        public TrackItem[] Items
        {
            // Unselected items only, in dictionary order rather than sorted.
            get { return m_visibleItems.Values.ToArray(); }
        }
        public TrackItem[] SelectedItems
        {
            get { return m_selectedItems.Values.ToArray(); }
        }
        public Track Parent
        {
            get ;
            set ;
        }
        public Track[] Children
        {
            // A copy; adding to it does not add children.
            get { return m_children.ToArray();  }
        }
        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                // VisibilityChanged is raised only on an actual change; SetVisibilityWithoutNotify
                // bypasses it.
                var isDifferent =  m_isVisible != value;
                m_isVisible     =  value;

                if (isDifferent)
                {
                    OnVisibilityChanged();
                }
            }
        }

        public Parameter<bool> m_contiguous = new Parameter<bool>();
        public Parameter<bool> m_locked = new Parameter<bool>();

        //====================================
        protected Track()
        {
            m_isVisible     = true;

            m_visibleItems  = new Dictionary<uint, TrackItem> ();
            m_selectedItems = new Dictionary<uint, TrackItem> ();
            m_children      = new List<Track>                 ();
            Parent          = null;
        }

        public void SetVisibilityWithoutNotify(bool p_value)
        {
            m_isVisible = p_value;
        }

        /// <summary>
        /// Refuses a child that is already present. Parent is set before TrackAdded is raised, so
        /// handlers see it set, and a subscribed Timeline rebuilds its rows from that event.
        /// </summary>
        public bool AddTrack(Track p_track)
        {
            if(m_children.Contains(p_track))
            {
                return false;
            }

            p_track.Parent = this;
            m_children.Add(p_track);
            OnTrackAdded(p_track);
            return true;
        }

        public bool RemoveTrack(Track p_track)
        {
            if(!m_children.Contains(p_track))
            {
                return false;
            }

            p_track.Parent = null;
            m_children.Remove(p_track);
            OnTrackRemoved(p_track);
            return true;
        }

        /// <summary>
        /// Only direct children become visible, without notification; grandchildren keep their own
        /// flags. The single TrackExpanded afterwards lets a listener rebuild once.
        /// </summary>
        public void Expand()
        {
            foreach(var track in m_children)
            {
                track.SetVisibilityWithoutNotify(true);
            }

            OnTrackExpanded();
        }

        public void Collapse()
        {
            foreach(var track in m_children)
            {
                track.SetVisibilityWithoutNotify(false);
            }

            OnTrackCollapsed();
        }

        /// <summary>
        /// Checks both maps, so a selected item still occupies its frame.
        /// </summary>
        public bool HasItem(uint p_frame)
        {
            return m_visibleItems.ContainsKey(p_frame) || m_selectedItems.ContainsKey(p_frame);
        }

        public bool IsSelected(uint p_frame)
        {
            return m_selectedItems.ContainsKey(p_frame);
        }

        /// <summary>
        /// Searches only the unselected map.
        /// </summary>
        public TrackItem GetItem(uint p_frame)
        {
            if (!m_visibleItems.ContainsKey(p_frame))
            {
                return null;
            }

            return m_visibleItems[p_frame];
        }

        public TrackItem GetSelectedItem(uint p_frame)
        {
            if (!m_selectedItems.ContainsKey(p_frame))
            {
                return null;
            }

            return m_selectedItems[p_frame];
        }

        /// <summary>
        /// Refused when any item, selected or not, already uses the frame. On success the item
        /// points to this track and joins the unselected map.
        /// </summary>
        public bool AddItem(TrackItem p_item)
        {
            if (HasItem(p_item.Frame))
            {
                return false;
            }

            p_item.Track = this;
            m_visibleItems.Add(p_item.Frame, p_item);
            OnItemAdded(p_item);
            return true;
        }

        /// <summary>
        /// The lookup is by frame alone, not by item identity. A selected item makes this return
        /// false.
        /// </summary>
        public bool RemoveItem(TrackItem p_item)
        {
            if (!m_visibleItems.ContainsKey(p_item.Frame))
            {
                return false;
            }

            p_item.Track = null;
            m_visibleItems.Remove(p_item.Frame);
            OnItemRemoved(p_item);
            return true;
        }

        /// <summary>
        /// Removes by frame from both maps, so it works whether or not the item is selected.
        /// </summary>
        public bool RemoveAnyItem(TrackItem p_item)
        {
            if (!HasItem(p_item.Frame))
            {
                return false;
            }

            p_item.Track = null;
            m_visibleItems.Remove(p_item.Frame);
            m_selectedItems.Remove(p_item.Frame);

            OnItemRemoved(p_item);
            return true;
        }

        /// <summary>
        /// The item is keyed again under its new frame, in the dictionary that holds it; a move
        /// onto a frame that holds an item is refused. uint addition can wrap around.
        /// </summary>
        public virtual bool MoveForward(TrackItem p_track, uint p_delta)
        {
            // A zero delta skips the check, since the item's own frame would always count as
            // taken. Example: an item at 10 with delta 3 and frame 13 free moves to 13, and
            // ItemChanged reports 13, old 10.
            if (p_delta > 0 && HasItem(p_track.Frame + p_delta))
            {
                return false;
            }
            var oldValue = p_track.Frame;
            // The map is chosen before the frame changes, because both maps are keyed by the old
            // frame.
            var items = IsSelected(oldValue) ? m_selectedItems : m_visibleItems;
            p_track.Frame   += p_delta;
            // The item is re-added only if removal succeeded, so an item held by neither map gains
            // no entry.
            if (items.Remove(oldValue)) items.Add(p_track.Frame, p_track);
            OnItemChanged(p_track, oldValue);
            return true;
        }

        public virtual bool MoveBackward(TrackItem p_track, uint p_delta)
        {
            // Refused when the move would go below frame 0 or onto a frame that holds an item.
            if (p_delta > p_track.Frame || p_delta > 0 && HasItem(p_track.Frame - p_delta))
            {
                return false;
            }
            // Example: an item at 5 moving back 5 lands on frame 0, while moving back 6 is
            // refused. As with MoveForward, a zero delta raises no ItemChanged.
            var oldValue = p_track.Frame;
            var items = IsSelected(oldValue) ? m_selectedItems : m_visibleItems;
            p_track.Frame   -= p_delta;
            if (items.Remove(oldValue)) items.Add(p_track.Frame, p_track);
            OnItemChanged(p_track, oldValue);
            return true;
        }

        /// <summary>
        /// Only an unselected item can be selected. It keeps its frame key but changes map, so
        /// GetSelectedItem finds it and GetItem no longer does.
        /// </summary>
        public bool SelectItem(TrackItem p_item)
        {
            if (!m_visibleItems.ContainsKey(p_item.Frame))
            {
                return false;
            }

            m_visibleItems.Remove(p_item.Frame);
            m_selectedItems.Add(p_item.Frame, p_item);
            OnItemSelectionChanged(p_item, true);
            return true;
        }

        /// <summary>
        /// Reverse of SelectItem; only an item found in the selected map is moved back.
        /// </summary>
        public bool DeselectItem(TrackItem p_item)
        {
            if (!m_selectedItems.ContainsKey(p_item.Frame))
            {
                return false;
            }

            m_selectedItems.Remove(p_item.Frame);
            m_visibleItems.Add(p_item.Frame, p_item);
            OnItemSelectionChanged(p_item, false);
            return true;
        }

        /// <summary>
        /// Children clear first, depth-first. SelectedItems is a copy, so deselecting inside the
        /// loop is allowed, and each item returns to the unselected map with an
        /// ItemSelectionChanged event.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var track in m_children)
            {
                track.ClearSelection();
            }

            foreach (var item in SelectedItems)
            {
                DeselectItem(item);
            }

            m_selectedItems.Clear();
        }

        protected virtual void OnVisibilityChanged()
        {
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this);
            }
        }

        protected virtual void OnTrackAdded(Track p_track)
        {
            if (TrackAdded != null)
            {
                TrackAdded(p_track);
            }
        }

        protected virtual void OnTrackRemoved(Track p_track)
        {
            if (TrackRemoved != null)
            {
                TrackRemoved(p_track);
            }
        }

        protected virtual void OnTrackExpanded()
        {
            if (TrackExpanded != null)
            {
                TrackExpanded(this);
            }
        }

        protected virtual void OnTrackCollapsed()
        {
            if (TrackCollapsed != null)
            {
                TrackCollapsed(this);
            }
        }

        protected virtual void OnItemAdded(TrackItem p_item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(p_item);
            }
        }

        protected virtual void OnItemRemoved(TrackItem p_item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(p_item);
            }
        }

        /// <summary>
        /// Raised only when the frame really changed, so a zero-delta move reports nothing.
        /// </summary>
        protected virtual void OnItemChanged(TrackItem p_item, uint p_oldFrame)
        {
            if (p_item.Frame != p_oldFrame && ItemChanged != null)
            {
                ItemChanged(new TrackItemEvent<uint>(p_item, p_item.Frame, p_oldFrame));
            }
        }

        /// <summary>
        /// Raised only once the maps agree with p_value, meaning after the item has moved. The
        /// event carries p_value as new and its opposite as old.
        /// </summary>
        protected virtual void OnItemSelectionChanged(TrackItem p_item, bool p_value)
        {
            if (m_selectedItems.ContainsKey(p_item.Frame) == p_value && ItemSelectionChanged != null)
            {
                ItemSelectionChanged(new TrackItemEvent<bool>(     p_item, p_value,     !p_value));
            }
        }
    }
}
