/*
 * Creates timeline keys and mirrors them as keyframes in the Battlehub Dopesheet clip. Two buttons
 * each build a key at the timeline's current sample, with its own copy of a key material. AddKey
 * picks the track and the animation property. RecordProperty and SetKeyframeValue then either
 * overwrite an existing keyframe, or register the key in Keys and write it through AddKeyframe.
 * For keys on shape tracks, SetKeyframeValue also raises OnKeyPairCreated, which LSIntervalManager
 * turns into intervals. Removals and moves go through the dopesheet clip and then set the timeline
 * control's m_drawEnable flag to request a redraw.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTEditor;
using Battlehub.RTCommon;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Concrete subclass of UnityEvent&lt;LSKey&gt; so the event type can be serialized.
    /// </summary>
    [Serializable]
    public class LSKeyEvent : UnityEvent<LSKey>
    {

    }
    public class LSKeyManager : MonoBehaviour
    {
        #region SelectKey
        /// <summary>
        /// All six events are replaced with new instances in OnEnable, so listeners added before
        /// it, including any from the Inspector, are dropped.
        /// </summary>
        public LSKeyEvent m_keyAddEvent;
        public LSKeyEvent m_keyDeletedEvent;
        public LSKeyEvent m_keySelectEvent;
        public LSKeyEvent m_keyDeselectEvent;
        public LSKeyEvent m_keyMoveEvent;
        public LSKeyEvent m_intervalKeyMoveEvent;
        #endregion
        #region REF
        [SerializeField]
        private AnimationPropertiesView m_propertiesView;
        private AnimationTimelineView m_timelineView;
        private LSTimelineControl m_timelineControl;
        private Dopesheet m_dopesheet;
        #endregion REF

        [SerializeField]
        private Button m_addIntervalButton;
        [SerializeField]
        private Button m_addKeyButton;

        [SerializeField]
        private Mesh m_shapeKeyInterval;
        [SerializeField]
        private Material m_materialKeyInterval;
        [SerializeField]
        private Mesh m_shapeKey;
        [SerializeField]
        private Material m_materialKey;
        /// <summary>
        /// Holds the keys registered through SetKeyframeValue. Membership tests use the value
        /// comparison in Contains rather than reference equality.
        /// </summary>
        public List<LSKey> m_keys;
        public AnimationTimelineView TimelineView
        {
            get
            {
                return m_timelineView;
            }
        }

        public Dopesheet Dopesheet
        {
            get
            {
                return m_dopesheet;
            }
        }

        public Material IntervalMaterial
        {
            get
            {
                return m_materialKeyInterval;
            }
        }

        public Texture IntervalTexture
        {
            get
            {
                return m_materialKeyInterval.mainTexture;
            }
        }

        public Mesh IntervalMesh
        {
            get
            {
                return m_shapeKeyInterval;
            }
        }

        public Material KeyMaterial
        {
            get
            {
                return m_materialKey;
            }
        }

        public Texture KeyTexture
        {
            get
            {
                return m_materialKey.mainTexture;
            }
        }

        public Mesh KeyMesh
        {
            get
            {
                return m_shapeKey;
            }
        }

        public List<LSKey> Keys
        {
            get { return m_keys; }
            set { m_keys = value; }
        }
        /// <summary>
        /// Raised with the two keys a new interval should span; LSIntervalManager subscribes to it.
        /// </summary>
        public event Action<LSIntervalManager.KeyPair> OnKeyPairCreated;


        /// <summary>
        /// The null checks only log and do not stop the later steps.
        /// </summary>
        private void OnEnable()
        {
            m_keyAddEvent = new LSKeyEvent();
            m_keyDeletedEvent = new LSKeyEvent();
            m_keySelectEvent = new LSKeyEvent();
            m_keyDeselectEvent = new LSKeyEvent();
            m_keyMoveEvent = new LSKeyEvent();
            m_intervalKeyMoveEvent = new LSKeyEvent();
            if (m_propertiesView == null)
                Debug.LogError(" AnimationPropertiesView Script not set");
            m_timelineView = GetComponentInParent<AnimationTimelineView>();
            if (m_timelineView == null)
                Debug.LogError(" AnimationTimelineView Script not found");
            m_timelineControl = GetComponentInParent<LSTimelineControl>();
            if (m_timelineControl == null)
                Debug.LogError(" LSTimelineControl Script is not found");
            m_dopesheet = GetComponent<Dopesheet>();
            if (m_dopesheet == null)
                Debug.LogError("Dopesheet Script not found");
            if (m_addIntervalButton == null)
                Debug.LogError("AddIntervalButton Button not set");
            if (m_addKeyButton == null)
                Debug.LogError("AddKeyButton Button not set");
            m_addIntervalButton.onClick.AddListener(AddKeyInterval);
            m_addKeyButton.onClick.AddListener(AddKeyActivity);
        }

        /// <summary>
        /// Interval keys and activity keys differ only in the first constructor argument (0 here, 1
        /// in AddKeyActivity) and in their mesh and material. Convert.ToUInt32 throws an
        /// OverflowException if the current sample is negative.
        /// </summary>
        public void AddKeyInterval()
        {
            m_timelineControl.UnselectAll();
            // A fresh material per key lets UpdateKey recolour one key without affecting others.
            Material material = new Material(m_materialKeyInterval);
            LSKey key = new LSKey(0, Convert.ToUInt32(m_timelineControl.CurrentSample), 0, m_shapeKeyInterval, material);
            AddKey(key);
        }

        public void AddKeyActivity()
        {
            m_timelineControl.UnselectAll();
            Material material = new Material(m_materialKey);
            LSKey key = new LSKey(1, Convert.ToUInt32(m_timelineControl.CurrentSample), 0, m_shapeKey, material);
            AddKey(key);
        }

        public void AddKey(LSKey p_key)
        {
            // A new key goes on the timeline's track of its row.
            p_key.Track = p_key.Track ?? m_timelineControl.m_timeline.GetVisibleTrack(p_key.Row);
            // For example, with one property selected and a key on row 1, Length 1 <= 1, so the
            // filtered list is used instead.
            RuntimeAnimationProperty[] properties = m_propertiesView.SelectedProps;
            if (properties.Length <= p_key.Row)
            {
                // When the selection does not reach the key's row, falls back to the leaf properties
                // that have a component, so p_key.Row indexes that filtered list.
                properties = m_propertiesView.Props.Where(p_p => p_p.ComponentType != null && (p_p.Children == null || p_p.Children.Count == 0)).ToArray();
            }
            RecordProperty(properties[p_key.Row], p_key);

        }
        /// <summary>
        /// Update the existing key with the same id
        /// </summary>
        /// <param name="p_key"></param>

        public void UpdateKey(LSKey p_key)
        {
            // Matched by m_itemId, so p_key can be an edited copy. The active flag and the colour
            // are copied, and the colour also goes into the material.
            LSKey key = Keys.Find(p_i => p_i.m_itemId == p_key.m_itemId);
            key.m_active.Value = p_key.m_active.Value;
            key.m_material.Value.color = p_key.m_color.Value;
            key.m_color.Value = p_key.m_color.Value;
            m_timelineControl.m_drawEnable = true;
        }

        #region REMOVE

        public void RemoveKey(LSKey p_key)
        {
            // The keyframe is looked up by the key's row and frame. A missing keyframe is skipped,
            // but the clip is refreshed and the key is removed from Keys either way.
            m_timelineControl.BeginRefresh();
            Dopesheet.DsKeyframe keyframe = m_dopesheet.Clip.GetKeyframe(p_key.Row, Convert.ToInt32(p_key.Frame));
            if (keyframe != null)
                m_dopesheet.Clip.RemoveKeyframes(true, keyframe);
            m_dopesheet.Clip.Refresh(true, true, true);
            Keys.Remove(p_key);
            m_timelineControl.m_drawEnable = true;
        }
        #endregion
        #region MOVE
        /// <summary>
        /// Moves the first selected keyframe by the delta
        /// </summary>
        /// <param name="p_key"></param>
        /// <param name="p_delta"></param>
        public void MoveKey(LSKey p_key, int p_delta)
        {

            // Requires at least one selected keyframe and moves only the first one, by column: Col
            // 12 with p_delta -3 becomes 9. The timeline is then set to p_key.Frame, which this
            // method does not change.
            IList<Dopesheet.DsKeyframe> selectedKeyframes = m_dopesheet.Clip.SelectedKeyframes;
            selectedKeyframes[0].Col += p_delta;
            m_dopesheet.Clip.Refresh(true, false, false);
            m_timelineControl.SetSample(Convert.ToInt32(p_key.Frame));
            m_keyMoveEvent.Invoke(p_key);
            m_timelineControl.m_drawEnable = true;
        }
        #endregion
        #region REFRESH
        /// <summary>
        /// Remove Key at same frame
        /// </summary>
        /// <param name="p_key"></param>
        public void RefreshList(LSKey p_key)
        {
            // Because Contains compares values, p_key itself need not be in Keys. RemoveKey still
            // deletes the dopesheet keyframe at its row and frame.
            if (Contains(p_key))
            {
                RemoveKey(p_key);
                Keys.Remove(p_key);
            }
        }
        #endregion
        #region CHECKERS
        private bool Contains(LSKey p_key)
        {
            // Two keys count as equal when value, frame, row, mesh, material colour and main
            // texture all match. Item ids and the active flag are not compared.
            return Keys.Any(key => key.Value == p_key.Value && key.Frame == p_key.Frame && (key.Row == p_key.Row)
                                   && key.m_shape.Value == p_key.m_shape.Value && key.m_material.Value.color == p_key.m_material.Value.color &&
                                   key.m_material.Value.mainTexture == p_key.m_material.Value.mainTexture);
        }
        #endregion

        #region UTILITIES
        private void RecordProperty(RuntimeAnimationProperty p_properties, LSKey p_key)
        {
            // Begin and End bracket the keyframe writes for the timeline view.
            m_timelineView.BeginSetKeyframeValues(true);
            if (p_properties.ComponentIsNull)
            {
                return;
            }
            if (p_properties.Children == null || p_properties.Children.Count == 0)
            {
                SetKeyframeValue(p_key);
            }
            else
            {
                // A property with children gets one SetKeyframeValue call per child, each with the
                // same key.
                foreach (RuntimeAnimationProperty child in p_properties.Children)
                {
                    int index = m_propertiesView.IndexOf(child);
                    SetKeyframeValue(p_key);
                }
            }
            m_timelineView.EndSetKeyframeValues(true);
        }

        /// <summary>
        /// Set the value of a Dopesheet key at a specified value, key verification is done
        /// </summary>
        /// <param name="p_key"></param>
        private void SetKeyframeValue(LSKey p_key)
        {
            Track track = p_key.Track;
            // An existing keyframe at the key's row and frame, or a selected one there, is
            // overwritten with the key's value. The key is registered and added only when neither
            // exists.
            Dopesheet.DsKeyframe keyframe = m_dopesheet.Clip.GetKeyframe(p_key.Row, Convert.ToInt32(p_key.Frame));
            if (keyframe == null)
            {
                keyframe = m_dopesheet.Clip.GetSelectedKeyframe(p_key.Row, Convert.ToInt32(p_key.Frame));
            }
            if (keyframe == null)
            {
                // Rows is indexed one past p_key.Row here, while AddKeyframe uses p_key.Row. This
                // row is used only to walk its ancestors below.
                Dopesheet.DsRow row = m_dopesheet.Clip.Rows[p_key.Row + 1];
                if (!Contains(p_key))
                {
                    Keys.Add(p_key);
                    if(track.m_type == E_SwimlineType.Shape)
                    {

                        // Shape keys are those on the first N rows, where N is the number of shape
                        // tracks: with two shape tracks, rows 0 and 1. p_key was added just above,
                        // so it is included.
                        List<LSKey> shapeKeys = Keys.FindAll(p_k => p_k.Row <= m_timelineControl.m_timeline.Tracks.Count((p_p) => p_p.m_type == E_SwimlineType.Shape) - 1);
                        if(track.m_contiguous.Value)
                        {
                            // The nearest keys before and after p_key are found by frame; keys on
                            // p_key's own frame belong to neither side. Example with keys at 10
                            // and 30: a new key at 40 pairs 30–40, and one at 5 pairs 5–10. One at
                            // 20 shortens an existing 10–30 interval to 10–20 and pairs 20–30.
                            if (shapeKeys.Count >= 2)
                            {
                                LSKey firstKey = null;
                                LSKey lastKey = null;

                                shapeKeys.FindAll(p_k => p_k.Frame < p_key.Frame).ForEach(p_k => {
                                    if (firstKey == null || firstKey.Frame < p_k.Frame)
                                        firstKey = p_k;
                                    });


                                shapeKeys.FindAll(p_k => p_k.Frame > p_key.Frame).ForEach(p_k => {
                                    if (lastKey == null || lastKey.Frame > p_k.Frame)
                                        lastKey = p_k;
                                    });

                                if (lastKey == null)
                                {
                                    OnKeyPairCreated?.Invoke(new LSIntervalManager.KeyPair() { FirstKey = firstKey, LastKey = p_key });
                                }
                                else if (firstKey == null)
                                {
                                    OnKeyPairCreated?.Invoke(new LSIntervalManager.KeyPair() { FirstKey = p_key, LastKey = lastKey });
                                }
                                else
                                {
                                    // An interval spanning exactly the two neighbouring keys, if any,
                                    // is shortened to end at the new key.
                                    LSInterval interval = m_timelineControl.m_intervalManager.Intervals.Find(p_interval => p_interval.KeyStart.Frame == firstKey.Frame && p_interval.KeyEnd.Frame == lastKey.Frame);
                                    if (interval != null)
                                    {
                                        interval.KeyEnd = p_key;
                                        m_timelineControl.m_intervalManager.m_intervalMoveEvent.Invoke(interval);
                                    }
                                    OnKeyPairCreated?.Invoke(new LSIntervalManager.KeyPair() { FirstKey = p_key, LastKey = lastKey });
                                }
                            }
                        }
                        else
                        {
                            // Off contiguous tracks, keys pair up in insertion order: each
                            // even-count arrival pairs with the shape key before it. Keys added at
                            // 10, 25, 40 and 50 give the pairs 10–25 and 40–50.
                            if(shapeKeys.Count % 2 == 0)
                            {
                                OnKeyPairCreated?.Invoke(new LSIntervalManager.KeyPair() { FirstKey = shapeKeys[shapeKeys.IndexOf(p_key) - 1], LastKey = p_key });
                            }
                        }
                    }
                    AddKeyframe(p_key,track);
                }
                // AddKeyframe runs once more for each ancestor of that row. Each call targets
                // p_key.Row, where HasKeyframe stops a second keyframe from being added.
                row = row.Parent;
                while (row != null)
                {
                    AddKeyframe(p_key, track);
                    row = row.Parent;
                }
            }
            else
            {
                keyframe.Value = p_key.Value;
                m_dopesheet.Clip.RaiseCurveModified(keyframe.Row.Index);
            }
            // Activity keys raise the add event whether they were newly added or only updated.
            if (track.m_type == E_SwimlineType.Activity)
                m_keyAddEvent.Invoke(p_key);
        }
        /// <summary>
        /// Add a keyframe
        /// </summary>
        /// <param name="p_key"></param>
        /// <param name="p_track"></param>
        private void AddKeyframe(LSKey p_key,Track p_track)
        {
            // Negative values cannot index the clip's rows or frames, so such keys are ignored.
            if (p_key.Frame < 0 || p_key.Row < 0)
                return;
            Dopesheet.DsRow row = m_dopesheet.Clip.Rows[p_key.Row];
            Dopesheet.DsKeyframe keyframe = new Dopesheet.DsKeyframe(row, (int)p_key.Frame, p_key.Value);
            // The clip is resized for the new keyframe before it is added. HasKeyframe keeps an
            // existing keyframe at that row and frame from being duplicated.
            m_dopesheet.Clip.ResizeClip(new Dopesheet.DsKeyframe[] { keyframe });
            if (!m_dopesheet.Clip.HasKeyframe(p_key.Row, Convert.ToInt32(p_key.Frame)))
            {
                m_dopesheet.Clip.AddKeyframes(keyframe);
            }
            // Only activity keyframes are selected after being added.
            if (p_track.m_type == E_SwimlineType.Activity)
                m_dopesheet.Clip.SelectKeyframes(keyframe);
            m_dopesheet.Clip.RefreshCurve(p_key.Row);
            row.RefreshCurve(p_key.Row);
            m_timelineControl.m_drawEnable = true;
        }
        #endregion
    }
}
