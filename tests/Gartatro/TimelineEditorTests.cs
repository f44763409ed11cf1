/*
 * These tests build the timeline editor's object tree in the constructor and keep the canvas
 * inactive while serialized fields are written by reflection. They then activate it, step frames
 * and call the two Init methods. Each test adds keys the way a user would: it moves the playhead
 * with SetSample, clicks a button, and checks the interval list, the events and the dopesheet
 * clip's keyframes. Dispose destroys every root object, so each test starts from an empty scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Gartatro
{
    /// <summary>
    /// The timeline editor as its scene holds it: a canvas with the animation timeline view, the
    /// LS timeline control, its scroll view and output, the dopesheet carrying the key and interval managers,
    /// the properties view, and a target with the AnimationProperty and LSRuntimeAnimation. Serialized fields
    /// are set before the objects wake, then frames run.
    /// </summary>
    public class TimelineEditorTests : IDisposable
    {
        private readonly LSTimelineControl m_control;
        private readonly LSKeyManager m_keys;
        private readonly LSIntervalManager m_intervals;
        /// <summary>
        /// AddAt clicks one of these two buttons; in these tests AddInterval keys on row 0 and
        /// AddKey keys on row 1.
        /// </summary>
        private readonly Button m_addInterval, m_addKey;
        private readonly Dopesheet m_dopesheet;

        /// <summary>
        /// Walks the type and each base type in turn, because GetField on a derived type does not
        /// return private fields declared in a base class. A renamed field fails setup with
        /// MissingFieldException instead of leaving the field unset without notice.
        /// </summary>
        private static void Set(object p_target, string p_field, object p_value)
        {
            for (Type t = p_target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) { f.SetValue(p_target, p_value); return; }
            }
            throw new MissingFieldException(p_field);
        }

        /// <summary>
        /// SetParent with false keeps the new RectTransform's local values as created, rather than
        /// changing them to keep its world position.
        /// </summary>
        private static GameObject Child(string p_name, GameObject p_parent)
        {
            GameObject go = new GameObject(p_name, typeof(RectTransform));
            go.transform.SetParent(p_parent.transform, false);
            return go;
        }

        public TimelineEditorTests()
        {
            // Stays outside the canvas, so it is active at once; it is only handed to the control
            // as its text label.
            GameObject label = new GameObject("LabelPrefab");
            LSTimelineLabel labels = Child("Labels", label).AddComponent<LSTimelineLabel>();
            labels.m_textRoot = (RectTransform)labels.transform;
            Set(labels, "m_textPrefab", new GameObject("Text", typeof(RectTransform)).AddComponent<TimelineText>());

            GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
            // Unity does not wake components added under an inactive object until it is activated,
            // so everything added below can have its fields set first.
            canvas.SetActive(false);
            canvas.AddComponent<Canvas>();
            GameObject view = Child("Animation", canvas);
            view.AddComponent<AnimationTimelineView>();
            m_control = view.AddComponent<LSTimelineControl>();
            Set(m_control, "m_textLabel", label);
            ScrollRect scroll = Child("Scroll", view).AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)Child("Viewport", scroll.gameObject).transform;
            scroll.content = (RectTransform)Child("Content", scroll.gameObject).transform;
            scroll.horizontalScrollbar = Child("H", scroll.gameObject).AddComponent<Scrollbar>();
            scroll.verticalScrollbar = Child("V", scroll.gameObject).AddComponent<Scrollbar>();
            Child("Output", view).AddComponent<RawImage>();
            GameObject sheet = Child("Dopesheet", view);
            m_dopesheet = sheet.AddComponent<Dopesheet>();
            m_keys = sheet.AddComponent<LSKeyManager>();
            m_intervals = sheet.AddComponent<LSIntervalManager>();
            AnimationPropertiesView properties = Child("Properties", canvas).AddComponent<AnimationPropertiesView>();
            m_addInterval = Child("AddInterval", canvas).AddComponent<Button>();
            m_addKey = Child("AddKey", canvas).AddComponent<Button>();
            // A single material instance is given to all three material fields.
            Material material = new Material((Shader)null);
            Set(m_keys, "m_propertiesView", properties);
            Set(m_keys, "m_addIntervalButton", m_addInterval);
            Set(m_keys, "m_addKeyButton", m_addKey);
            Set(m_keys, "m_materialKeyInterval", material);
            Set(m_keys, "m_materialKey", material);
            Set(m_intervals, "m_materialInterval", material);
            Set(m_intervals, "m_colorsInterval", new List<Color>());

            GameObject camera = new GameObject("TimelineGraphicsCamera");
            camera.AddComponent<Camera>();
            camera.AddComponent<RenderTextureCamera>();
            GameObject target = new GameObject("Target") { tag = "AnimationTarget" };
            target.AddComponent<AnimationProperty>();
            LSRuntimeAnimation animation = target.AddComponent<LSRuntimeAnimation>();

            // Activating the canvas wakes all components under it together. The first Step runs a
            // frame before the explicit Init calls; the second runs one after them, animation
            // first, then control.
            canvas.SetActive(true);
            PlayerLoop.Step();
            animation.Init();
            m_control.Init();
            PlayerLoop.Step();
        }

        public void Dispose()
        {
            // FindObjectsOfType(true) also returns inactive objects. Only roots are destroyed,
            // because DestroyImmediate on a root also takes its children, so no child is destroyed
            // twice.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.transform.parent == null))
                Object.DestroyImmediate(go);
        }

        /// <summary>
        /// Returns the last key in the list, so it assumes the click appends a new key. If the
        /// click added none, the previous key would be returned.
        /// </summary>
        private LSKey AddAt(int p_sample, Button p_button)
        {
            m_control.SetSample(p_sample);
            p_button.onClick.Invoke();
            return m_keys.Keys.Last();
        }

        [Fact]
        public void KeysMakeIntervalsAndAreMovedAndRemovedThroughTheDopesheet()
        {
            List<LSInterval> added = new List<LSInterval>();
            // The listener is attached before any key exists, so it records every interval added
            // in this test.
            m_intervals.m_intervalAddEvent.AddListener(added.Add);

            // A single row-0 key opens no interval; the key at 30 closes it, giving interval
            // 10-30.
            LSKey first = AddAt(10, m_addInterval);
            Assert.Empty(m_intervals.Intervals);
            LSKey second = AddAt(30, m_addInterval);
            LSInterval interval = Assert.Single(m_intervals.Intervals);
            Assert.Same(interval, Assert.Single(added));
            Assert.Same(first, interval.KeyStart);
            Assert.Same(second, interval.KeyEnd);
            Assert.Equal(E_SwimlineType.Shape, first.Track.m_type);
            Assert.True(m_dopesheet.Clip.HasKeyframe(0, 10) && m_dopesheet.Clip.HasKeyframe(0, 30));

            // An activity key is keyed on row 1 and left selected: moving it moves its keyframe.
            LSKey activity = AddAt(20, m_addKey);
            Assert.Equal(E_SwimlineType.Activity, activity.Track.m_type);
            Assert.Equal(1, activity.Row);
            // An offset of 5 moves the row-1 keyframe from 20 to 25, and none is left at 20.
            m_keys.MoveKey(activity, 5);
            Assert.True(m_dopesheet.Clip.HasKeyframe(1, 25));
            Assert.False(m_dopesheet.Clip.HasKeyframe(1, 20));

            // Removing a key of the interval removes the interval with both its keys and its label.
            m_intervals.m_timelineLabel.AddText(interval.ID, 0, 1, "BLEU");
            m_intervals.RefreshList(first);
            Assert.Empty(m_intervals.Intervals);
            Assert.Equal(new[] { activity }, m_keys.Keys);
            Assert.False(m_dopesheet.Clip.HasKeyframe(0, 10) || m_dopesheet.Clip.HasKeyframe(0, 30));
            Assert.Empty(m_intervals.m_timelineLabel.LabelDictionary);
        }

        [Fact]
        public void IntervalRulesOfTheKeyAndIntervalManagers()
        {
            Material material = new Material((Shader)null);

            // A second pair over the same frames adds no interval and raises no add event.
            LSKey first = AddAt(10, m_addInterval);
            LSKey second = AddAt(30, m_addInterval);
            // The listener is attached only after the first pair, so it can only see an event
            // raised by the duplicate.
            List<LSInterval> added = new List<LSInterval>();
            m_intervals.m_intervalAddEvent.AddListener(added.Add);
            // These keys are new objects on row 0 at frames 10 and 30, so the check is by frame,
            // not by reference.
            m_intervals.AddInterval(new LSKey(0, 10, 0, null, material), new LSKey(0, 30, 0, null, material), "BLEU", null, material);
            Assert.Single(m_intervals.Intervals);
            Assert.Empty(added);

            // A key on a cell that holds a keyframe updates that keyframe's value and adds no key.
            LSKey activity = AddAt(20, m_addKey);
            int keys = m_keys.Keys.Count;
            // Row 1, frame 20 already holds the activity keyframe, so this sets its value to 5 and
            // adds no key.
            m_keys.AddKey(new LSKey(1, 20, 5f, null, material));
            Assert.Equal(keys, m_keys.Keys.Count);
            Assert.Equal(5f, m_dopesheet.Clip.GetSelectedKeyframe(1, 20).Value);

            // On a contiguous track each key chains to its neighbours, and removing a middle key
            // bridges them with one interval.
            m_intervals.RefreshList(first);
            // With the interval gone, removing the activity key empties the scene of keys before
            // the contiguous case.
            m_keys.RemoveKey(activity);
            Assert.Empty(m_intervals.Intervals);
            // Only track 0 is switched, so only the row-0 keys below chain.
            m_control.m_timeline.GetVisibleTrack(0).m_contiguous.Value = true;
            // Keys at 10, 30 and 50 give intervals 10-30 and 30-50.
            LSKey a = AddAt(10, m_addInterval), b = AddAt(30, m_addInterval), c = AddAt(50, m_addInterval);
            Assert.Equal(new[] { "10-30", "30-50" }, m_intervals.Intervals.Select(i => i.KeyStart.Frame + "-" + i.KeyEnd.Frame));
            // Removing b at 30 joins its neighbours into one interval, 10-50, and b leaves the key
            // list.
            m_intervals.RefreshContiguousList(b);
            LSInterval bridge = Assert.Single(m_intervals.Intervals);
            Assert.Same(a, bridge.KeyStart);
            Assert.Same(c, bridge.KeyEnd);
            Assert.DoesNotContain(b, m_keys.Keys);
        }

        [Fact]
        public void AnActivityKeyIsAddedWhileOnePropertyIsSelected()
        {
            AnimationPropertiesView properties = Object.FindObjectOfType<AnimationPropertiesView>();
            // Exactly one property is selected: the first whose ComponentType is set.
            properties.SelectedProps = new[] { properties.Props.First(p_p => p_p.ComponentType != null) };

            LSKey activity = AddAt(20, m_addKey);
            Assert.Equal(1, activity.Row);
            Assert.True(m_dopesheet.Clip.HasKeyframe(1, 20));
        }
    }
}
