/*
 * Keeps copies of entity behaviours so that a feature's values can be copied from one scene entity
 * and pasted onto another. Whether a copy may be stored depends on the application mode and the
 * feature. In design mode the entity's own behaviour is copied, while simulation and reporting
 * modes only snapshot the transform. Copies are keyed by behaviour type, and retrieval works only
 * in design mode and returns a fresh clone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin.Data
{
    public class XRClipboard
    {
        private XRApplication m_application;
        /// <summary>
        /// Holds at most one entry per concrete behaviour type, keyed by the type of the stored
        /// copy.
        /// </summary>
        private Dictionary<Type, Behaviour> m_behavioursStored;

        public XRClipboard(XRApplication p_application)
        {
            m_application = p_application;
            m_behavioursStored = new Dictionary<Type, Behaviour>();
        }

        public bool CanStoreBehaviour(SceneEntity p_from, Feature p_feature)
        {
            // Any mode other than these three refuses every copy.
            if (m_application.CurrentMode != XRApplicationMode.DESIGN
                && m_application.CurrentMode != XRApplicationMode.SIMULATION
                && m_application.CurrentMode != XRApplicationMode.REPORTING)
            {
                return false;
            }

            if (!p_from.HasFeature(p_feature))
            {
                return false;
            }

            switch (p_feature)
            {
                // Transform can be copied in all three allowed modes.
                case Feature.TRANSFORM:
                    return true;
                case Feature.ANIMATION:
                case Feature.SIGNALS:
                case Feature.ALARMS:
                case Feature.BEHAVIOUR_TREE:
                case Feature.CAMERA:
                    // These features can be copied only in design mode, and any feature not listed
                    // falls through to false.
                    return m_application.CurrentMode == XRApplicationMode.DESIGN;
            }

            return false;
        }

        public bool CanGetStoredBehaviour(SceneEntity p_target, Feature p_feature)
        {
            if (m_application.CurrentMode != XRApplicationMode.DESIGN)
            {
                return false;
            }
            // Pasting needs three things: a stored copy whose type matches the key derived from
            // the feature and the target's entity type, the feature present on the target, and
            // canPastValues set on the target.
            Type type = Behaviour.GetType(p_feature, p_target.EntityType);
            var vKeyContained = m_behavioursStored.ContainsKey(type);
            var vTargetContains = p_target.HasFeature(p_feature);
            return vKeyContained && vTargetContains && p_target.InspectorConfiguration.canPastValues;
        }

        public void StoreBehaviour(SceneEntity p_entity, Feature p_feature)
        {
            if (!CanStoreBehaviour(p_entity, p_feature))
                return;

            // CanStoreBehaviour has already passed, so only these modes reach here. If
            // TryGetBehaviour fails, nothing is stored.
            if (m_application.CurrentMode == XRApplicationMode.DESIGN)
            {
                if (p_entity.TryGetBehaviour(p_feature, out Behaviour result))
                {
                    StoreBehaviour(result);
                }
            }
            else if (m_application.CurrentMode == XRApplicationMode.SIMULATION
                    || m_application.CurrentMode == XRApplicationMode.REPORTING)
            {
                if (p_feature == Feature.TRANSFORM)
                {
                    // Builds a new transform behaviour from the live handler values, capturing the
                    // entity's current runtime pose.
                    TransformBehaviour vBehaviour = new TransformBehaviour(Feature.TRANSFORM);
                    vBehaviour.position = p_entity.TransformHandler.Position;
                    vBehaviour.rotation = p_entity.TransformHandler.Rotation;
                    vBehaviour.scale = p_entity.TransformHandler.Scale;
                    StoreBehaviour(vBehaviour);
                }
            }
        }

        public Behaviour GetBehaviourStored(SceneEntity p_target, Feature p_feature)
        {
            if (!CanGetStoredBehaviour(p_target, p_feature))
                return null;

            Type type = Behaviour.GetType(p_feature, p_target.EntityType);
            if (m_behavioursStored.ContainsKey(type))
            {
                var vResult = m_behavioursStored[type];
                // Returns a clone, so the caller can edit the result without changing the stored
                // entry, and repeated pastes stay identical.
                return vResult.Clone();
            }
            return null;
        }

        private void StoreBehaviour(Behaviour p_behaviour)
        {
            // Cloning on store detaches the entry from the source, so later edits to the source do
            // not change what gets pasted.
            Behaviour vBehaviour = p_behaviour.Clone();
            Type type = p_behaviour.GetType();
            // A copy of the same type replaces the previous one, so only the most recent copy per
            // type is kept.
            if (m_behavioursStored.ContainsKey(type))
            {
                m_behavioursStored[type] = vBehaviour;
            }
            else
            {
                m_behavioursStored.Add(type, vBehaviour);
            }
        }
    }
}
