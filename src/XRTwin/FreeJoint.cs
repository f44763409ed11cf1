/*
 * Binds a free-joint panel to the selected rigid-body handlers: a damping toggle, translation and
 * rotation damping values, and a welded flag. Changing the damping toggle runs a callback that
 * shows or hides both damping wrappers from the first handler's setting. The welded editor is
 * bound either to the weld-at-start property or to the live weld property, depending on which init
 * method the owner calls.
 */
using GARTATRO.RuntimeEditor;
using XRTwin.Data;
using Battlehub.RTEditor;
using System;
using UnityEngine;
using static Battlehub.Utils.Strong;

namespace XRTwin
{
    public class FreeJoint: PhysicsJoint
    {

        [SerializeField]
        private BoolEditor m_useDamping;

        [SerializeField]
        private GameObject m_rotationDampingWrapper;

        [SerializeField]
        private FloatEditor m_rotationDampingValue;

        [SerializeField]
        private GameObject m_translationDampingWrapper;

        [SerializeField]
        private FloatEditor m_translationDampingValue;

        [SerializeField]
        private BoolEditor m_welded;

        public override void Initialize(RigidBodyHandler[] p_rigidBodyHandlers, RigidBodyHandler p_firstRigidBodyHandler, Action<object> p_focusOnClick)
        {
            m_useDamping.Init(p_rigidBodyHandlers, p_rigidBodyHandlers,
              MemberInfo((RigidBodyHandler p_x) => p_x.UseDamping),
              null,
              null,
              null,
              null,
            () => OnUseDampingFreeJoint(p_firstRigidBodyHandler));

            m_translationDampingValue.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.TranslationDampingValue));
            m_rotationDampingValue.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.RotationDampingValue));
        }

        /// <summary>
        /// Reads only the first handler, so with mixed damping settings across a multi-selection
        /// the wrappers follow that one.
        /// </summary>
        private void OnUseDampingFreeJoint(RigidBodyHandler p_rigidBodyHandler)
        {
            m_rotationDampingWrapper.SetActive(p_rigidBodyHandler.UseDamping);
            m_translationDampingWrapper.SetActive(p_rigidBodyHandler.UseDamping);
        }

        public override void InitWeldAtStart(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.WeldAtStart), label: "Welded");
        }

        /// <summary>
        /// Rebinds the same welded editor that InitWeldAtStart uses, so whichever of the two ran
        /// last decides which property the toggle edits.
        /// </summary>
        public override void InitWeldMode(RigidBodyHandler[] p_rigidBodyHandlers)
        {
            m_welded.Init(p_rigidBodyHandlers, MemberInfo((RigidBodyHandler p_rigidBodyEntity) => p_rigidBodyEntity.IsWeld), label: "Welded");
        }


    }
}
