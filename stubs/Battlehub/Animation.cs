// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTEditor: the animation editor. The animation window
// and its views (properties, timeline), the runtime animation component, its clips and animated properties, and the
// timeline control with its dopesheet: rows (one for the clip, one per property) holding keyframes by column, with
// selection, add, remove, move and the curves rebuilt from the keyframes. State and events only, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Battlehub.RTEditor
{
    /// <summary>A member of a component that a clip animates; properties with children stand for their parts.</summary>
    public class RuntimeAnimationProperty
    {
        public Component Component { get; set; }
        public string ComponentTypeName { get; set; }
        public string ComponentDisplayName { get; set; }
        public string PropertyName { get; set; }
        public string PropertyDisplayName { get; set; }
        public string AnimationPropertyName { get; set; }
        public List<RuntimeAnimationProperty> Children { get; set; }
        public Type ComponentType => string.IsNullOrEmpty(ComponentTypeName) ? null : Type.GetType(ComponentTypeName);
        public bool ComponentIsNull => Component == null;
    }

    public class RuntimeAnimationClip : ScriptableObject
    {
        public List<RuntimeAnimationProperty> Properties { get; } = new List<RuntimeAnimationProperty>();
        public void Add(RuntimeAnimationProperty property) { Properties.Add(property); }
    }

    public class RuntimeAnimation : MonoBehaviour
    {
        public IList<RuntimeAnimationClip> Clips { get; set; } = new List<RuntimeAnimationClip>();
    }

    /// <summary>The animation window; its target is the object whose animation it edits.</summary>
    public class AnimationView : RuntimeWindow
    {
        public GameObject TargetGameObject { get; set; }
    }

    /// <summary>Points the animation window at the selected object; subclasses choose another target.</summary>
    public class AnimationViewImpl : MonoBehaviour
    {
        IRTE m_editor;
        protected AnimationView AnimationView { get; private set; }

        protected virtual void Awake()
        {
            AnimationView = GetComponent<AnimationView>();
            m_editor = IOC.Resolve<IRTE>();
            if (m_editor != null) m_editor.Selection.SelectionChanged += OnSelectionChanged;
        }
        protected virtual void OnDestroy()
        {
            if (m_editor != null) m_editor.Selection.SelectionChanged -= OnSelectionChanged;
        }
        protected virtual void OnSelectionChanged(Object[] unselectedObjects)
        {
            AnimationView.TargetGameObject = m_editor.Selection.activeGameObject;
        }
    }

    /// <summary>The list of the clip's properties; the leaves are the keyframed rows.</summary>
    public class AnimationPropertiesView : MonoBehaviour
    {
        public List<RuntimeAnimationProperty> Props { get; set; } = new List<RuntimeAnimationProperty>();
        public RuntimeAnimationProperty[] SelectedProps { get; set; } = new RuntimeAnimationProperty[0];
        public int IndexOf(RuntimeAnimationProperty property) { return Props.IndexOf(property); }
    }

    /// <summary>
    /// The timeline of the edited clip. Setting a clip lists its properties in the properties view and gives the
    /// dopesheet one row for the clip and one per property, children under their parent.
    /// </summary>
    public class AnimationTimelineView : MonoBehaviour
    {
        RuntimeAnimationClip m_clip;
        public RuntimeAnimationClip Clip
        {
            get => m_clip;
            set
            {
                m_clip = value;
                List<RuntimeAnimationProperty> props = new List<RuntimeAnimationProperty>();
                Dopesheet.DsAnimationClip ds = new Dopesheet.DsAnimationClip();
                Dopesheet.DsRow root = ds.AddRow(true, -1, 0, null);
                void Add(RuntimeAnimationProperty p, Dopesheet.DsRow parent)
                {
                    props.Add(p);
                    Dopesheet.DsRow row = ds.AddRow(true, parent.Index, 0, null);
                    if (p.Children != null) foreach (RuntimeAnimationProperty c in p.Children) Add(c, row);
                }
                if (value != null) foreach (RuntimeAnimationProperty p in value.Properties) Add(p, root);
                AnimationPropertiesView view = FindObjectOfType<AnimationPropertiesView>(true);
                if (view != null) view.Props = props;
                Dopesheet dopesheet = GetComponentInChildren<Dopesheet>(true);
                if (dopesheet != null) dopesheet.Clip = ds;
            }
        }
        public void BeginSetKeyframeValues(bool refresh) { }
        public void EndSetKeyframeValues(bool refresh)
        {
            if (refresh) GetComponentInChildren<Dopesheet>(true)?.Clip?.Refresh(true, true, true);
        }
    }

    /// <summary>The keyframes of a clip on a grid: a row per property, a column per sample.</summary>
    public class Dopesheet : MonoBehaviour
    {
        public DsAnimationClip Clip { get; set; }

        public class DsKeyframe
        {
            public DsRow Row { get; set; }
            public int Col { get; set; }
            public float Value { get; set; }
            public DsKeyframe(DsRow row, int col, float value) { Row = row; Col = col; Value = value; }
        }

        public class DsRow
        {
            internal DsAnimationClip m_clip;
            public int Index { get; internal set; }
            public bool IsVisible { get; set; }
            public DsRow Parent { get; internal set; }
            public List<DsRow> Children { get; internal set; }
            public AnimationCurve Curve { get; set; }

            /// <summary>Rebuilds the curve from the row's keyframes, a key per column at col / frameRate.</summary>
            public void RefreshCurve(float frameRate)
            {
                Curve = new AnimationCurve(m_clip.Keyframes.Where(k => k.Row == this).OrderBy(k => k.Col)
                    .Select(k => new Keyframe(k.Col / frameRate, k.Value)).ToArray());
            }
        }

        /// <summary>
        /// Keyframes are either selected or not: GetKeyframe finds the unselected ones, GetSelectedKeyframe the
        /// selected ones, HasKeyframe both. A cell holds one keyframe.
        /// </summary>
        public class DsAnimationClip
        {
            readonly List<DsRow> m_rows = new List<DsRow>();
            readonly List<DsKeyframe> m_keyframes = new List<DsKeyframe>();
            readonly List<DsKeyframe> m_selected = new List<DsKeyframe>();

            public event Action Modified;
            public float FrameRate { get; set; } = 60;
            public int ColsCount { get; set; } = 61;
            public int TotalSample => ColsCount;
            public int RowsCount => m_rows.Count;
            public IList<DsRow> Rows => m_rows;
            public DsKeyframe[] Keyframes => m_keyframes.ToArray();
            public IList<DsKeyframe> SelectedKeyframes => m_selected.ToList();

            DsKeyframe Find(int row, int col) { return m_keyframes.FirstOrDefault(k => k.Row.Index == row && k.Col == col); }
            public bool HasKeyframe(int row, int col) { return Find(row, col) != null; }
            public bool IsSelected(int row, int col) { return m_selected.Any(k => k.Row.Index == row && k.Col == col); }
            public DsKeyframe GetKeyframe(int row, int col) { DsKeyframe k = Find(row, col); return k != null && !m_selected.Contains(k) ? k : null; }
            public DsKeyframe GetSelectedKeyframe(int row, int col) { DsKeyframe k = Find(row, col); return k != null && m_selected.Contains(k) ? k : null; }

            public DsRow GetRowByVisibleIndex(int index)
            {
                return index >= 0 ? m_rows.Where(r => r.IsVisible).ElementAtOrDefault(index) : null;
            }

            public DsRow AddRow(bool isVisible, int parentIndex, float initialValue, AnimationCurve curve)
            {
                DsRow parent = parentIndex >= 0 && parentIndex < m_rows.Count ? m_rows[parentIndex] : null;
                DsRow row = new DsRow { m_clip = this, Index = m_rows.Count, IsVisible = isVisible, Parent = parent, Curve = curve };
                if (parent != null) (parent.Children ?? (parent.Children = new List<DsRow>())).Add(row);
                m_rows.Add(row);
                return row;
            }

            /// <summary>Removes the row, its children and their keyframes; the rows after it move up.</summary>
            public bool RemoveRow(int index)
            {
                if (index < 0 || index >= m_rows.Count) return false;
                DsRow row = m_rows[index];
                if (row.Children != null) foreach (DsRow child in row.Children.ToArray()) RemoveRow(child.Index);
                row.Parent?.Children.Remove(row);
                m_keyframes.RemoveAll(k => k.Row == row);
                m_selected.RemoveAll(k => k.Row == row);
                m_rows.Remove(row);
                for (int i = 0; i < m_rows.Count; i++) m_rows[i].Index = i;
                Modified?.Invoke();
                return true;
            }

            public void Expand(int row, int count) { SetChildrenVisible(row, true); }
            public void Collapse(int row, int count) { SetChildrenVisible(row, false); }
            void SetChildrenVisible(int row, bool visible)
            {
                if (m_rows[row].Children != null) foreach (DsRow child in m_rows[row].Children) child.IsVisible = visible;
            }

            /// <summary>A keyframe on an occupied cell is not added.</summary>
            public void AddKeyframes(params DsKeyframe[] keyframes)
            {
                foreach (DsKeyframe k in keyframes)
                    if (!HasKeyframe(k.Row.Index, k.Col)) m_keyframes.Add(k);
                Modified?.Invoke();
            }

            /// <summary>Removes the keyframes on the cells given; with all false the selected ones stay.</summary>
            public void RemoveKeyframes(bool all, params DsKeyframe[] keyframes)
            {
                foreach (DsKeyframe k in keyframes)
                {
                    DsKeyframe stored = Find(k.Row.Index, k.Col);
                    if (stored == null || (!all && m_selected.Contains(stored))) continue;
                    m_keyframes.Remove(stored);
                    m_selected.Remove(stored);
                }
                Modified?.Invoke();
            }

            /// <summary>Selects the keyframes stored on the cells given, in order.</summary>
            public void SelectKeyframes(params DsKeyframe[] keyframes)
            {
                foreach (DsKeyframe k in keyframes)
                {
                    DsKeyframe stored = Find(k.Row.Index, k.Col);
                    if (stored != null && !m_selected.Contains(stored)) m_selected.Add(stored);
                }
            }

            public void UnselectKeyframes(params DsKeyframe[] keyframes)
            {
                foreach (DsKeyframe k in keyframes) m_selected.Remove(Find(k.Row.Index, k.Col));
            }

            /// <summary>Grows the clip so that each keyframe's column fits.</summary>
            public void ResizeClip(IEnumerable<DsKeyframe> keyframes)
            {
                foreach (DsKeyframe k in keyframes) ColsCount = Math.Max(ColsCount, k.Col + 1);
            }

            public void RefreshCurve(int row) { m_rows[row].RefreshCurve(FrameRate); }
            public void RaiseCurveModified(int row) { RefreshCurve(row); Modified?.Invoke(); }

            public void Refresh(bool curves, bool keyframes, bool rows)
            {
                if (curves) foreach (DsRow row in m_rows) row.RefreshCurve(FrameRate);
                Modified?.Invoke();
            }
        }
    }

    public class TimelineGridParameters
    {
        public int VertLines;
        public int VertLinesSecondary;
        public int HorLines;
        public int HorLinesSecondary;
        public Color LineColor;
        public float FixedHeight;
    }

    /// <summary>The grid behind the timeline; it keeps the parameters it draws with.</summary>
    public class TimelineGrid : MonoBehaviour
    {
        public TimelineGridParameters Parameters { get; private set; }
        public void SetGridParameters(TimelineGridParameters parameters) { Parameters = parameters; }
    }

    /// <summary>A ruler or label text of the timeline.</summary>
    public class TimelineText : MonoBehaviour
    {
        public string Text { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsSecondary { get; set; }
        public void ForceMeshUpdate() { }
    }

    public class TimelineBoxSelectionCancelArgs : EventArgs
    {
        public Vector2 LocalPoint { get; }
        public bool Cancel { get; set; }
        public TimelineBoxSelectionCancelArgs(Vector2 localPoint) { LocalPoint = localPoint; }
    }

    /// <summary>The rubber band over the timeline: BeginSelection may be cancelled, Selection gives the cells.</summary>
    public class TimelineBoxSelection : MonoBehaviour
    {
        public event Action<TimelineBoxSelectionCancelArgs> BeginSelection;
        public event Action<Vector2Int, Vector2Int> Selection;
        public bool RaiseBeginSelection(Vector2 localPoint)
        {
            TimelineBoxSelectionCancelArgs args = new TimelineBoxSelectionCancelArgs(localPoint);
            BeginSelection?.Invoke(args);
            return !args.Cancel;
        }
        public void RaiseSelection(Vector2Int min, Vector2Int max) { Selection?.Invoke(min, max); }
    }

    /// <summary>The control that shows a dopesheet: the current sample within the clip's columns.</summary>
    public class TimelineControl : MonoBehaviour
    {
        Dopesheet m_dopesheet;
        public int CurrentSample { get; private set; }

        protected virtual void Awake() { m_dopesheet = GetComponentInChildren<Dopesheet>(true); }
        protected virtual void OnEnable() { }
        protected virtual void OnDestroy() { }
        public void Init() { CurrentSample = 0; }

        public void SetSample(int sample)
        {
            int cols = m_dopesheet != null && m_dopesheet.Clip != null ? m_dopesheet.Clip.ColsCount : int.MaxValue;
            CurrentSample = Mathf.Clamp(sample, 0, cols - 1);
        }
        public void BeginRefresh() { }
        protected virtual void OnClipModified() { }
        protected float ResizeClip(float samples) { return (samples + 2) / 12; }
    }
}
