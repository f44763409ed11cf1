/*
 * On every selection change, points the animation view at the GameObject tagged AnimationTarget,
 * ignoring the selection.
 */
using UnityEngine;
using Battlehub.RTEditor;

namespace GARTATRO.RuntimeEditor
{
    public class AnimationViewOverride : AnimationViewImpl
    {
        protected override void OnSelectionChanged(Object[] p_unselectedObjects)
        {
            AnimationView.TargetGameObject = GameObject.FindWithTag("AnimationTarget");
        }
    }
}
