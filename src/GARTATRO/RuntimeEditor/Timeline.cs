/*
 * Holds root tracks and keeps two depth-first flattenings of the whole track tree: every track,
 * and the visible ones. Adding a root, or a child to a track already known here, subscribes to
 * that track's events. Later child changes, expands and collapses therefore rebuild both lists
 * through UpdateRowIndexes, which also writes each track's Index and VisibleIndex. Frame queries
 * take a row in the full list plus a frame. Item operations go to each item's own Track.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public class Timeline : ITrackController
    {
        public event Action<Timeline> Modified;

        public event Action<Track> TrackAdded;
        public event Action<Track> TrackRemoved;
        public event Action<Track> TrackExpanded;
        public event Action<Track> TrackCollapsed;

        /// <summary>
        /// True while Expand or Collapse walks the roots. The per-track expand and collapse
        /// callbacks then skip their rebuild, leaving a single rebuild at the end.
        /// </summary>
        private bool m_visibilityPending;

        /// <summary>
        /// The top-level tracks; the other two lists are rebuilt from these.
        /// </summary>
        private readonly List<Track> m_roots;
        /// <summary>
        /// Visible tracks in depth-first order; a track's position here equals its VisibleIndex.
        /// </summary>
        private readonly List<Track> m_visible;
        /// <summary>
        /// Every track in depth-first order, hidden ones included; a track's position equals its
        /// Index, and frame queries index into this list by row.
        /// </summary>
        private readonly List<Track> m_tracks;

        private int TracksCount
        {
            get { return m_tracks.Count; }
        }

        public int VisibleTracksCount
        {
            get { return m_visible.Count; }
        }

        public float Duration          { get; }

        public float FrameRate         { get; }

        public uint  FramesCount       { get; private set; }

        public uint  FirstFrame        { get; private set; }
        
        public uint  LastFrame         { get; private set; }

        public IEnumerable<Track> AllTracks
        {
            get { return m_roots; }
        }

        public IEnumerable<Track> Tracks
        {
            get { return m_visible; }
        }

        /// <summary>
        /// Only unselected items of visible tracks; selected items live in separate per-track maps
        /// and come from SelectedItems.
        /// </summary>
        public IEnumerable<TrackItem> Items
        {
            get { return m_visible.SelectMany(p_track => p_track.Items); }
        }

        public IEnumerable<TrackItem> SelectedItems
        {
            get { return m_visible.SelectMany(p_track => p_track.SelectedItems); }
        }

        protected Timeline()
        {
            m_visibilityPending    = false;

            m_roots                = new List<Track>();
            m_visible              = new List<Track>();
            m_tracks               = new List<Track>();
        }

        public Timeline(float p_duration, float p_frameRate = 60.0f) : this()
        {
            Duration    =  p_duration;
            FrameRate   =  p_frameRate;
            // The frame count is duration times rate, rounded up: 2.5 s at 60 fps gives 150, and
            // 1.01 s gives 61. A negative CeilToInt result makes Convert.ToUInt32 throw
            // OverflowException. LastFrame starts equal to the count, one past the highest valid
            // frame.
            FramesCount =  Convert.ToUInt32(Mathf.CeilToInt(p_duration * FrameRate));
            FirstFrame  =  0;
            LastFrame   =  FramesCount;
        }

        /// <summary>
        /// The rate is derived from the count instead of the reverse. A zero duration gives an
        /// infinite or NaN rate.
        /// </summary>
        public Timeline(float p_duration, uint p_framesCount) : this()
        {
            Duration    =  p_duration;
            FramesCount =  p_framesCount;
            // This stores frames per second. For example, 120 frames over 2 s gives 60.
            FrameRate   =  p_framesCount / p_duration;
            FirstFrame  =  0;
            LastFrame   =  FramesCount;
        }

        /// <summary>
        /// Indexes by visible row; out-of-range rows give null instead of throwing.
        /// </summary>
        public Track GetVisibleTrack(int p_index)
        {
            if (p_index < 0 || p_index >= m_visible.Count)
            {
                return null;
            }

            return m_visible[p_index];
        }

        /// <summary>
        /// p_track is a row in the full list, hidden tracks included, not a visible row. Rows or
        /// frames out of range answer false: with 150 frames, frame 150 is rejected before any
        /// track is asked.
        /// </summary>
        public bool HasItem(uint p_track, uint p_frame)
        {
            if (!IsIndexValid(p_track, p_frame))
            {
                return false;
            }

            return m_tracks[Convert.ToInt32(p_track)].HasItem(p_frame);
        }

        public bool IsSelected(uint p_track, uint p_frame)
        {
            if (!IsIndexValid(p_track, p_frame))
            {
                return false;
            }

            return m_tracks[Convert.ToInt32(p_track)].IsSelected(p_frame);
        }

        /// <summary>
        /// Finds only unselected items; a selected one gives null here and is fetched with
        /// GetSelectedItem.
        /// </summary>
        public TrackItem GetItem(uint p_track, uint p_frame)
        {
            if (!IsIndexValid(p_track, p_frame))
            {
                return null;
            }

            return m_tracks[Convert.ToInt32(p_track)].GetItem(p_frame);
        }

        public TrackItem GetSelectedItem(uint p_track, uint p_frame)
        {
            if (!IsIndexValid(p_track, p_frame))
            {
                return null;
            }

            return m_tracks[Convert.ToInt32(p_track)].GetSelectedItem(p_frame);
        }

        /// <summary>
        /// Each item's Track must already be set, since the call is forwarded to it. The track
        /// refuses a frame that is already taken, and that result is not reported.
        /// </summary>
        public void AddItems(params TrackItem[] p_items)
        {
            foreach (var item in p_items)
            {
                item.Track.AddItem(item);
            }
        }

        /// <summary>
        /// Removes only unselected items; RemoveAnyItems removes selected ones too.
        /// </summary>
        public void RemoveItems(params TrackItem[] p_items)
        {
            foreach (var item in p_items)
            {
                item.Track.RemoveItem(item);
            }
        }

        public void RemoveAnyItems(params TrackItem[] p_items)
        {
            foreach (var item in p_items)
            {
                item.Track.RemoveAnyItem(item);
            }
        }

        /// <summary>
        /// Each item moves from its track's unselected map to its selected map; an item that is
        /// already selected stays as it is.
        /// </summary>
        public void SelectItems(params TrackItem[] p_items)
        {
            foreach (var item in p_items)
            {
                item.Track.SelectItem(item);
            }
        }

        public void DeselectItems(params TrackItem[] p_items)
        {
            foreach (var item in p_items)
            {
                item.Track.DeselectItem(item);
            }
        }

        /// <summary>
        /// Walks roots only, but each track first clears its children recursively, so the whole
        /// tree ends deselected.
        /// </summary>
        public void ClearSelectedItems()
        {
            foreach (var track in m_roots)
            {
                track.ClearSelection();
            }
        }

        /// <summary>
        /// Refuses a root that is already present. The callback subscribes to the root's events,
        /// raises TrackAdded and rebuilds the row lists.
        /// </summary>
        public bool AddTrack(Track p_track)
        {
            if (m_roots.Contains(p_track))
            {
                return false;
            }

            p_track.Parent = null;

            m_roots.Add(p_track);
            AddTrackCallback(p_track);
            return true;
        }

        /// <summary>
        /// Only roots are removed here. Children go through their parent Track, whose event reaches
        /// RemoveTrackCallback.
        /// </summary>
        public bool RemoveTrack(Track p_track)
        {
            if (!m_roots.Contains(p_track))
            {
                return false;
            }

            p_track.Parent = null;

            m_roots.Remove(p_track);
            RemoveTrackCallback(p_track);
            return true;
        }

        /// <summary>
        /// Each root is made visible without notification and expanded. The pending flag stops each
        /// root's expand event from rebuilding rows. TrackExpanded is still raised per root, and
        /// the rows are rebuilt once at the end.
        /// </summary>
        public void Expand()
        {
            m_visibilityPending = true;

            foreach (var track in m_roots)
            {
                track.SetVisibilityWithoutNotify(true);
                track.Expand();

                OnTrackExpanded(track);
            }

            m_visibilityPending = false;
            UpdateRowIndexes();
        }

        /// <summary>
        /// Mirror of Expand: roots and their direct children are hidden without notification.
        /// Deeper tracks keep their own flags and can stay in the visible list.
        /// </summary>
        public void Collapse()
        {
            m_visibilityPending = true;

            foreach (var track in m_roots)
            {
                track.SetVisibilityWithoutNotify(false);
                track.Collapse();

                OnTrackCollapsed(track);
            }

            m_visibilityPending = false;
            UpdateRowIndexes();
        }

        /// <summary>
        /// Only ever grows the frame count: an item at or past the end sets the count to one past
        /// its frame. For example, 150 frames and an item at 200 give 201. FirstFrame and LastFrame
        /// are not touched.
        /// </summary>
        public void Resize(IEnumerable<TrackItem> p_items)
        {
            foreach (var item in p_items)
            {
                if (FramesCount <= item.Frame)
                {
                    FramesCount = item.Frame + 1;
                }
            }
        }
        
        public void Refresh()
        {
            RefreshFirstAndLastSample();
        }

        private bool IsIndexValid(uint p_track, uint p_frame)
        {
            return p_track < TracksCount && p_frame < FramesCount;
        }

        /// <summary>
        /// Row-major flat index: track 2, frame 5 with 150 frames gives 305.
        /// </summary>
        private uint GetIndex(uint p_track, uint p_frame)
        {
            return (p_track * FramesCount) + p_frame;
        }

        //=====================
        private void RefreshFirstAndLastSample()
        {
            // With no roots the range collapses to 0..0.
            if(m_roots.Count == 0)
            {
                FirstFrame = 0;
                LastFrame  = 0;
                return;
            }
            // Starting min at FramesCount and max at 0 means roots with no items on visible tracks
            // leave FirstFrame at FramesCount and LastFrame at 0.
            var minFrame = FramesCount;
            var maxFrame = 0u;

            foreach(var item in Items)
            {
                minFrame = Math.Min(minFrame, item.Frame);
                maxFrame = Math.Max(maxFrame, item.Frame);
            }
            
            // Selected items sit in separate maps, so this second pass is needed for the full
            // range.
            foreach(var item in SelectedItems)
            {
                minFrame = Math.Min(minFrame, item.Frame);
                maxFrame = Math.Max(maxFrame, item.Frame);
            }

            FirstFrame = minFrame;
            LastFrame  = maxFrame;
        }

        /// <summary>
        /// Depth-first numbering: a track takes the next overall index before its children. It
        /// takes a visible index only if its own flag is set, and -1 otherwise. A hidden parent
        /// does not hide its children here. Example: root A with children B (hidden) and C gives
        /// Index 0, 1, 2 and VisibleIndex 0, -1, 1.
        /// </summary>
        private void SetTrackIndexes(Track p_track, ref uint p_index, ref int p_visibility)
        {
            p_track.Index = p_index++;
            m_tracks.Add(p_track);

            if (p_track.IsVisible)
            {
                p_track.VisibleIndex =  p_visibility++;
                m_visible.Add(p_track);
            }
            else
            {
                p_track.VisibleIndex =  -1;
            }

            foreach (var child in p_track.Children)
            {
                SetTrackIndexes(child, ref p_index, ref p_visibility);
            }
        }

        /// <summary>
        /// Every structural or visibility change must end here; otherwise Index, VisibleIndex and
        /// the row-based queries go stale.
        /// </summary>
        private void UpdateRowIndexes()
        {
            m_visible.Clear();
            m_tracks.Clear ();

            var indexAll = 0u;
            var indexVisible = 0;

            foreach (var track in m_roots)
            {
                SetTrackIndexes(track, ref indexAll, ref indexVisible);
            }
        }

        //=====================
        private void RegisterTrack(Track p_track)
        {
            // These subscriptions let changes anywhere in the tree reach the timeline. A child
            // added later fires this track's TrackAdded, which in turn registers the child.
            p_track.TrackAdded    += AddTrackCallback;
            p_track.TrackRemoved  += RemoveTrackCallback;
            p_track.TrackExpanded += ExpandTrackCallback;
            p_track.TrackCollapsed+= CollapseTrackCallback;
            p_track.ItemAdded     += AddTrackItemCallback;
        }

        private void UnregisterTrack(Track p_track)
        {
            p_track.TrackAdded    -= AddTrackCallback;
            p_track.TrackRemoved  -= RemoveTrackCallback;
            p_track.TrackExpanded -= ExpandTrackCallback;
            p_track.TrackCollapsed-= CollapseTrackCallback;
            p_track.ItemAdded     -= AddTrackItemCallback;
        }

        private void VisibilityCallback(Track p_track)
        {
            UpdateRowIndexes();
        }

        /// <summary>
        /// TrackAdded is raised before the rebuild, so listeners still see the old Index and
        /// VisibleIndex values.
        /// </summary>
        private void AddTrackCallback(Track p_track)
        {
            RegisterTrack(p_track);

            OnTrackAdded(p_track);
            UpdateRowIndexes();
        }

        /// <summary>
        /// TrackRemoved is raised before the rebuild, so the removed track still holds its old
        /// indexes when listeners run.
        /// </summary>
        private void RemoveTrackCallback(Track p_track)
        {
            UnregisterTrack(p_track);

            OnTrackRemoved(p_track);
            UpdateRowIndexes();
        }

        /// <summary>
        /// Rebuilds rows when a single track expands. It is skipped during Timeline.Expand, which
        /// rebuilds once itself.
        /// </summary>
        private void ExpandTrackCallback(Track p_track)
        {
            if (m_visibilityPending)
            {
                return;
            }

            UpdateRowIndexes();
        }

        private void CollapseTrackCallback(Track p_track)
        {
            if (m_visibilityPending)
            {
                return;
            }

            UpdateRowIndexes();
        }

        /// <summary>
        /// Only widens the range; nothing here shrinks it again except Refresh. Example: a range of
        /// 10..40 and a new item at 55 give 10..55.
        /// </summary>
        private void AddTrackItemCallback(TrackItem p_item)
        {
            if (p_item.Frame > LastFrame)
            {
                LastFrame = p_item.Frame;
            }

            if (p_item.Frame < FirstFrame)
            {
                FirstFrame = p_item.Frame;
            }
        }

        public void OnModified()
        {
            if (Modified != null)
            {
                Modified(this);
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

        protected virtual void OnTrackExpanded(Track p_track)
        {
            if (TrackExpanded != null)
            {
                TrackExpanded(p_track);
            }
        }

        protected virtual void OnTrackCollapsed(Track p_track)
        {
            if (TrackCollapsed != null)
            {
                TrackCollapsed(p_track);
            }
        }
    }
}
