/*
 * Plays a list of animation tracks on one shared coroutine host, stepping each track's
 * IAnimationInfo by the frame time until it is no longer in progress. Tracks play in sequence, in
 * index or reverse order, or all at once, and TrackStarted and TrackEnded fire around each one.
 * Depending on the repeat mode, the whole pass runs again, and Mirror flips direction between
 * passes. The static methods are ready-made value callbacks for layout and transform targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battlehub.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Tracks of value animations stepped each frame: played one after the other (forward or
    /// backward) or all together; at the end they stop (Keep), restart, or play back (Mirror).
    /// </summary>
    public class UIAnimation
    {
        /// <summary>
        /// LoopRestart plays tracks in sequence like Forward but makes Play loop even with Keep.
        /// </summary>
        public enum PlayMode { Forward, Backward, Simultaneously, LoopRestart }
        /// <summary>
        /// Only Keep ends playback: Repeat, Mirror and Continuous all loop until Stop, and of those
        /// only Mirror changes anything between passes.
        /// </summary>
        public enum RepeatMode { Keep, Repeat, Mirror, Continuous }

        public struct Parameters
        {
            public UIAnimation animation;
            public int track;
        }

        public event Action<UIAnimation> AnimationEnded;
        /// <summary>A track (its index) starts or ends playing.</summary>
        public event Action<UIAnimation, int> TrackStarted;
        public event Action<UIAnimation, int> TrackEnded;

        private readonly PlayMode m_playMode;
        private readonly RepeatMode m_repeatMode;
        /// <summary>
        /// Track factories are called anew at the start of every pass, so each pass gets a fresh
        /// animation object.
        /// </summary>
        private readonly List<Func<Parameters, IAnimationInfo>> m_tracks = new List<Func<Parameters, IAnimationInfo>>();
        private readonly List<IAnimationInfo> m_running = new List<IAnimationInfo>();
        /// <summary>
        /// Whether the tracks of the current pass are wrapped to run from end to start; it starts
        /// true only for Backward and flips after each Mirror pass.
        /// </summary>
        private bool m_backward;
        private Coroutine m_coroutine;
        /// <summary>
        /// Shared by every UIAnimation; created on the first Run and kept across scene loads, so
        /// all coroutines run on one host object.
        /// </summary>
        private static MonoBehaviour s_runner;

        /// <summary>
        /// True from Run until Stop or the end of Play; a looping mode keeps it true until Stop.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>Plays the tracks once, one after the other.</summary>
        public UIAnimation() : this(PlayMode.Forward, RepeatMode.Keep)
        {
        }

        public UIAnimation(PlayMode p_playMode, RepeatMode p_repeatMode)
        {
            m_playMode = p_playMode;
            m_repeatMode = p_repeatMode;
            m_backward = p_playMode == PlayMode.Backward;
        }

        public void AddTrack(Func<Parameters, IAnimationInfo> p_track)
        {
            m_tracks.Add(p_track);
        }

        public void ClearTrack()
        {
            m_tracks.Clear();
        }

        /// <summary>The callback given to a track's animation: it calls the action with the value.</summary>
        public AnimationCallback<object, T> CreateCallback<T>(AnimationCallback<object, T> p_action, int p_track)
        {
            return (p_target, p_value, p_t, p_completed) => p_action(p_target, p_value, p_t, p_completed);
        }

        public void Run(object p_context = null)
        {
            // Stopping first makes a second Run restart from scratch rather than run two
            // coroutines at once.
            Stop();
            // With no tracks the run ends here: IsRunning stays false and AnimationEnded is not
            // raised.
            if (m_tracks.Count == 0)
            {
                return;
            }
            if (s_runner == null)
            {
                GameObject go = new GameObject("UIAnimation");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<AnimationRunner>();
            }
            IsRunning = true;
            m_coroutine = s_runner.StartCoroutine(Play());
        }

        public void Stop()
        {
            // Only the stepping halts; the current animation is left where it was, and neither
            // TrackEnded nor AnimationEnded is raised.
            if (m_coroutine != null && s_runner != null)
            {
                s_runner.StopCoroutine(m_coroutine);
            }
            m_coroutine = null;
            IsRunning = false;
        }

        private IEnumerable<int> Order()
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                // Indices are reversed when exactly one of m_backward and Backward mode holds; for
                // example, a Forward, Mirror run with three tracks plays 0,1,2, then 2,1,0 with
                // each track reversed.
                yield return m_backward && m_playMode != PlayMode.Backward || !m_backward && m_playMode == PlayMode.Backward ? m_tracks.Count - 1 - i : i;
            }
        }

        private IEnumerator Play()
        {
            do
            {
                if (m_playMode == PlayMode.Simultaneously)
                {
                    m_running.Clear();
                    for (int i = 0; i < m_tracks.Count; i++)
                    {
                        m_running.Add(Create(i));
                        TrackStarted?.Invoke(this, i);
                    }
                    // Steps come after the yield, so nothing advances in the starting frame; null
                    // tracks are skipped, and the pass lasts as long as the slowest track.
                    while (m_running.Exists(p_info => p_info != null && p_info.InProgress))
                    {
                        yield return null;
                        m_running.ForEach(p_info => p_info?.Step(Time.deltaTime));
                    }
                    for (int i = 0; i < m_tracks.Count; i++)
                    {
                        TrackEnded?.Invoke(this, i);
                    }
                }
                else
                {
                    foreach (int i in Order())
                    {
                        IAnimationInfo info = Create(i);
                        TrackStarted?.Invoke(this, i);
                        // A null animation ends its track at once, without waiting a frame.
                        while (info != null && info.InProgress)
                        {
                            yield return null;
                            info.Step(Time.deltaTime);
                        }
                        TrackEnded?.Invoke(this, i);
                    }
                }

                if (m_repeatMode == RepeatMode.Mirror)
                {
                    m_backward = !m_backward;
                }
            }
            while (m_repeatMode != RepeatMode.Keep || m_playMode == PlayMode.LoopRestart);

            IsRunning = false;
            m_coroutine = null;
            AnimationEnded?.Invoke(this);
        }

        /// <summary>Creates the track's animation; played backward, it starts at its end.</summary>
        private IAnimationInfo Create(int p_track)
        {
            IAnimationInfo info = m_tracks[p_track](new Parameters { animation = this, track = p_track });
            if (info != null && m_backward)
            {
                info = new ReversedAnimation(info);
            }
            return info;
        }

        private class ReversedAnimation : IAnimationInfo
        {
            private readonly IAnimationInfo m_inner;
            private float m_t;
            /// <summary>
            /// Putting the inner animation at its end right away makes the reversed run start from
            /// the last value.
            /// </summary>
            public ReversedAnimation(IAnimationInfo p_inner) { m_inner = p_inner; m_inner.T = 1; }
            public float Duration => m_inner.Duration;
            /// <summary>
            /// The outer progress is clamped to 0..1 and mirrored into the inner one; with Duration
            /// 0.5 and a 0.1 s frame, T becomes 0.2 and the inner T becomes 0.8.
            /// </summary>
            public float T { get => m_t; set { m_t = Mathf.Clamp01(value); m_inner.T = 1 - m_t; } }
            public bool InProgress => m_t < 1;
            public void Abort() { m_t = 1; }
            /// <summary>
            /// A zero or negative duration finishes in a single step.
            /// </summary>
            public void Step(float p_deltaTime) { T = Duration <= 0 ? 1 : m_t + p_deltaTime / Duration; }
        }

        private class AnimationRunner : MonoBehaviour { }

        /// <summary>
        /// Each callback casts the target directly, so a target of another type throws
        /// InvalidCastException.
        /// </summary>
        public static void ChangeMinWidthLayoutElement(object p_target, float p_value, float p_t, bool p_completed)
        {
            ((LayoutElement)p_target).minWidth = p_value;
        }

        public static void ChangeFlexibleWidthLayoutElement(object p_target, float p_value, float p_t, bool p_completed)
        {
            ((LayoutElement)p_target).flexibleWidth = p_value;
        }

        /// <summary>Turns the transform about its Z axis to the value, in degrees.</summary>
        public static void RotateZ(object p_target, float p_value, float p_t, bool p_completed)
        {
            Transform transform = (Transform)p_target;
            Vector3 angles = transform.localEulerAngles;
            // Only the Z angle is replaced; X and Y are read back and kept.
            transform.localEulerAngles = new Vector3(angles.x, angles.y, p_value);
        }

        public static void ChangePosition(object p_target, Vector2 p_value, float p_t, bool p_completed)
        {
            ((RectTransform)p_target).anchoredPosition = p_value;
        }

        public static void ChangeYSize(object p_target, float p_value, float p_t, bool p_completed)
        {
            RectTransform rect = (RectTransform)p_target;
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, p_value);
        }
    }
}
