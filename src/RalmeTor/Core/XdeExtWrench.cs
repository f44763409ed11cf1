using System;
using System.Linq;

using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core.Component;
using Zenject;
using RalmeTor.Core;
using xde_types.core;


namespace RalmeTor.Core
{
    /// <summary>
    /// XdeBehaviour Class to Control a XDE ExtWrench object, If you want low level access to the XDE API for
    /// a ExtWrench, use the class RalmeTor.Core.Component.UCExtWrench. You access to this component from a XdeBehaviour object using
    /// its Component property
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde External Wrench")]
    public class XdeExtWrench : XdeBehaviour, IXdeStateLoader
    {
        [Inject]
        private UCExtWrench m_component;

        public XdeRigidBody targetRigidBody;
        /// <summary>
        /// Applied wrench, resolved in Koenig Frame result
        /// </summary>
        public xde.unity.math.Wrench wrench; // resolved in the Koenig frame
        /// <summary>
        /// Koenig frame is the frame attached to the body's barycenter, the principal axes of inertia of the body and parallel to the ground (Z is aligned with gravity)
        /// </summary>
        public bool useKoenigFrame;

        public bool enableOnStart = true;

        public bool useImplicitIntegration = true;

        bool extWrenchEnabled;

        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            // Set even when registration was skipped, so Enabled reflects enableOnStart on an
            // inactive object.
            extWrenchEnabled = enableOnStart;
        }

        public UCExtWrench Component { get { return m_component; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        void Reset()
        {
            if (targetRigidBody == null)
                targetRigidBody = base.GetComponent<XdeRigidBody>();
        }

        public bool Enabled { get { return extWrenchEnabled; } }

        public async void SetEnabled(bool value)
        {
            await SetEnabledAsync(value);
        }
        public async Task SetEnabledAsync(bool value)
        {
            // The flag is set before the client call completes, so Enabled reports the requested
            // state even if Enable or Disable fails.
            extWrenchEnabled = value;
            if (value)
                await m_component.Enable();
            else
                await m_component.Disable();
        }

        /// <summary>
        /// The field is updated first because the component reads the wrench from this behaviour
        /// when Write is called.
        /// </summary>
        public void Write(xde.unity.math.Wrench wrench)
        {
            this.wrench = wrench;
            m_component.Write();
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // A saved state only restores the enabled-at-start flag; apply_velocity is ignored and
            // the wrench itself is not restored.
            if(o.GetType() == typeof(bool))
            {
                this.enableOnStart = (bool)o;
                return true;
            }
            else
                return false;
        }
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool value = false;
            // Returns the byte count consumed so the caller can advance its offset to the next
            // serialized state.
            int size = xde_types.xde_bool.deserialize(src, ref value, offset);
            ApplyState(value, apply_velocity);
            return size;
        }
    }


}
