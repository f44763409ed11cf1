/*
 * Abstract base for joint inspector panels: it forwards restriction and theme to two
 * ComponentBehaviour targets, one for the joint panel and one for weld controls, declares
 * Initialize for binding editors to handlers, and supplies empty virtual weld and destroy hooks
 * for subclasses to override.
 */
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;

namespace XRTwin
{
    public abstract class PhysicsJoint : MonoBehaviour
    {
        [Header("Physics Joint")]
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour = default;
        [SerializeField]
        private ComponentBehaviour m_isWeldBehaviour = default;

        public abstract void Initialize(Data.RigidBodyHandler[] p_rigidBodyHandlers, Data.RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick);

        public void SetMode(bool p_restricted, Theme p_theme)
        {
            this.m_componentBehaviour.SetMode(p_restricted, p_theme);
        }

        public void SetWeldedMode(bool p_restricted, Theme p_theme)
        {
            this.m_isWeldBehaviour.SetMode(p_restricted, p_theme);
        }

        public virtual void InitWeldAtStart(Data.RigidBodyHandler[] p_rigidBodyHandlers) { }
        public virtual void InitWeldMode(Data.RigidBodyHandler[] p_rigidBodyHandlers) { }

        /// <summary>
        /// Empty so joints without listeners need not override; subclasses clean up here.
        /// </summary>
        public virtual void OnDestroy()
        {
        }


    }
}
