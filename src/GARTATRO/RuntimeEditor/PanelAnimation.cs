/*
 * Animates a dock panel region and, when present, one neighbouring region under the same parent by
 * tweening their LayoutElement widths. The constructor finds the enclosing Region and its
 * neighbour, captures each one's LayoutElement and Resizer children, and wires the events.
 * RunOpenAnimation builds fresh tracks on a single shared UIAnimation and plays them together.
 * EnableResizer and DisableResizer switch the resizer objects of both regions on or off.
 */
using Battlehub.RTCommon;
using Battlehub.UIControls.DockPanels;
using Battlehub.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    public class PanelAnimation
    {
        /// <summary>
        /// Raised whenever the active workspace's root region reports a RectTransform resize;
        /// subscribed only when a sibling region was found.
        /// </summary>
        public event Action Initialized;
        /// <summary>
        /// Raised each time the shared animation ends, whichever run produced it.
        /// </summary>
        public event Action CloseEndAnimation;

        private readonly IWindowManager m_windowManager;

        private readonly RectTransform m_parent;

        private readonly AnimatedRegion m_current;

        /// <summary>
        /// Left at its default, with null layout and resizers, when the parent has no child at the
        /// computed sibling index.
        /// </summary>
        private readonly AnimatedRegion m_sibling;

        private readonly UIAnimation m_animation;

        /// <summary>
        /// False while a run is in progress; RunOpenAnimation ignores calls made during that time.
        /// </summary>
        public bool CanRun => !m_animation.IsRunning;
        public LayoutElement LayoutElement => m_current.layout;

        public PanelAnimation(Transform p_transform)
        {
            m_windowManager = IOC.Resolve<IWindowManager>();

            // The Region is looked up on this transform or an ancestor, and its parent is expected
            // to be a RectTransform.
            Region currentRegion = p_transform.GetComponentInParent<Region>();
            Transform region = currentRegion.transform;

            m_parent = region.parent as RectTransform;

            m_current = InitRegion(currentRegion);

            int siblingIndex = region.GetSiblingIndex();
            // Alternates between the first two children: index 0 gives 1 and index 1 gives 0,
            // while index 2 would give 1 again.
            siblingIndex = ++siblingIndex % 2;

            // With a lone child at index 0, the computed index 1 is out of range, so no sibling is
            // set up.
            if (m_parent.childCount > siblingIndex)
            {
                Region siblingRegion = m_parent.GetChild(siblingIndex).GetComponent<Region>();
                m_sibling = InitRegion(siblingRegion);

                HandleRectTransformResize handle = m_windowManager.ActiveWorkspace.DockPanel.RootRegion.gameObject.GetComponent<HandleRectTransformResize>();
                handle.RectTransformResized += OnInitialized;
            }

            m_animation = new UIAnimation(UIAnimation.PlayMode.Forward, UIAnimation.RepeatMode.Keep);

            // Every completed run, opening or not, ends up raising CloseEndAnimation.
            m_animation.AnimationEnded += OnCloseEnded;
        }

        public void RunOpenAnimation(float p_newWidth, float p_duration, float p_minWidth)
        {
            RunOpenCloseAnimation(p_newWidth, p_duration, p_minWidth);
        }

        private void RunOpenCloseAnimation(float p_newWidth, float p_duration, float p_minWidth)
        {
            if (m_animation.IsRunning)
            {
                return;
            }

            // Stopping and clearing first keeps tracks from earlier runs from piling up on the
            // shared animation.
            m_animation.Stop();
            m_animation.ClearTrack();
            // Both flexible widths tween toward p_minWidth, and the last track moves the current
            // minWidth to p_newWidth, all with p_duration and EaseInOutQuad.
            if (m_sibling.layout != null)
            {
                m_animation.AddTrack(animationParams => CreateFlexibleWidthAnimation(animationParams, m_sibling.layout, p_minWidth, p_duration));
            }
            m_animation.AddTrack(animationParams => CreateFlexibleWidthAnimation(animationParams, m_current.layout, p_minWidth, p_duration));
            m_animation.AddTrack(animationParams => CreateResizeAnimation(animationParams, p_newWidth, p_duration));

            m_animation.Run(null);
        }

        private void OnCloseEnded(UIAnimation p_arg1)
        {
            OnCloseEndAnimation();
        }

        public void EnableResizer()
        {
            foreach (Resizer resizer in m_current.resizers)
            {
                resizer.gameObject.SetActive(true);
            }

            // The ?? covers the default sibling, whose resizers array is null.
            foreach (Resizer resizer in m_sibling.resizers ?? new Resizer[0])
            {
                resizer.gameObject.SetActive(true);
            }
        }

        public void DisableResizer()
        {
            foreach (Resizer resizer in m_current.resizers)
            {
                resizer.gameObject.SetActive(false);
            }

            foreach (Resizer resizer in m_sibling.resizers ?? new Resizer[0])
            {
                resizer.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Takes a snapshot at construction, so resizers added under the region later are not
        /// toggled.
        /// </summary>
        private AnimatedRegion InitRegion(Region p_region)
        {
            return new AnimatedRegion()
            {
                region = p_region,
                layout = p_region.GetComponent<LayoutElement>(),
                resizers = p_region.GetComponentsInChildren<Resizer>(),
            };
        }

        /// <summary>
        /// The start value is read when the track is built, so a minWidth of 50 and a p_newWidth of
        /// 300 tween 50 to 300 over p_duration.
        /// </summary>
        private FloatAnimationInfo CreateResizeAnimation(UIAnimation.Parameters p_parameters, float p_newWidth, float p_duration)
        {
            return new FloatAnimationInfo(
                m_current.layout.minWidth,
                p_newWidth,
                p_duration,
                AnimationInfo<object, float>.EaseInOutQuad,
                p_parameters.animation.CreateCallback<float>(UIAnimation.ChangeMinWidthLayoutElement, p_parameters.track),
                m_current.layout);
        }

        /// <summary>
        /// Tweens flexibleWidth of the given element from its current value to p_newWidth, which
        /// callers here pass as p_minWidth.
        /// </summary>
        private FloatAnimationInfo CreateFlexibleWidthAnimation(UIAnimation.Parameters p_parameters, LayoutElement p_layoutElements, float p_newWidth, float p_duration)
        {
            return new FloatAnimationInfo(
                p_layoutElements.flexibleWidth,
                p_newWidth,
                p_duration,
                AnimationInfo<object, float>.EaseInOutQuad,
                p_parameters.animation.CreateCallback<float>(UIAnimation.ChangeFlexibleWidthLayoutElement, p_parameters.track),
                p_layoutElements);
        }

        private void OnInitialized()
        {
            Initialized?.Invoke();
        }

        private void OnCloseEndAnimation()
        {
            CloseEndAnimation?.Invoke();
        }

        /// <summary>
        /// Groups a region with the LayoutElement and resizers that the animation and the toggles
        /// act on.
        /// </summary>
        private struct AnimatedRegion
        {
            public Region region;

            public LayoutElement layout;

            public Resizer[] resizers;
        }
    }
}
