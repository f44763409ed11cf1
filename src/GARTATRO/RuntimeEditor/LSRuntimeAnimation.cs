/*
 * Creates one clip named Animation at Start, animating the m_interval and m_key flags of the
 * AnimationProperty component on the same GameObject. That clip becomes this animation's only
 * clip. Init later finds the scene's AnimationTimelineView and hands it the same clip. Init must
 * therefore run after Start, or the timeline receives a null clip.
 */
using Battlehub.Utils;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Custom RE Runtime Anim.
    /// </summary>
    public class LSRuntimeAnimation : Battlehub.RTEditor.RuntimeAnimation
    {
        Battlehub.RTEditor.RuntimeAnimationClip m_clip;

        Battlehub.RTEditor.AnimationTimelineView m_timelineView;

        AnimationProperty m_animationProperty;

        private void Start()
        {
            // Returns null if no AnimationProperty is attached, so both properties below would
            // reference no component.
            m_animationProperty = GetComponent<AnimationProperty>();

            m_clip = ScriptableObject.CreateInstance<Battlehub.RTEditor.RuntimeAnimationClip>();
            m_clip.name = "Animation";
            List<Battlehub.RTEditor.RuntimeAnimationClip> list = new List<Battlehub.RTEditor.RuntimeAnimationClip>();
            list.Add(m_clip);
            // Replaces any previous clip list with this one-element list.
            Clips = list;

            Battlehub.RTEditor.RuntimeAnimationProperty property = new Battlehub.RTEditor.RuntimeAnimationProperty();
            property.Component = m_animationProperty;
            property.ComponentTypeName = "GARTATRO.RuntimeEditor.AnimationProperty,GARTATRO";
            property.ComponentDisplayName = "AnimationProperty";

            property.AnimationPropertyName = " ";
            property.PropertyDisplayName = " ";
            // Must equal the bool field's name in AnimationProperty.
            property.PropertyName = "m_interval";

            m_clip.Add(property);

            property = new Battlehub.RTEditor.RuntimeAnimationProperty();
            property.Component = m_animationProperty;
            property.ComponentTypeName = "GARTATRO.RuntimeEditor.AnimationProperty,GARTATRO";
            property.ComponentDisplayName = "AnimationProperty";

            property.AnimationPropertyName = " ";
            property.PropertyDisplayName = " ";
            property.PropertyName = "m_key";

            m_clip.Add(property);
        }

        public void Init()
        {
            // Takes the first active timeline view found, so Init expects one to exist in the
            // scene.
            m_timelineView = (Battlehub.RTEditor.AnimationTimelineView)FindObjectOfType(typeof(Battlehub.RTEditor.AnimationTimelineView));

            m_timelineView.Clip = m_clip;
        }
       
    }
}
