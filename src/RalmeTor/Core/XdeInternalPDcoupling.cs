/*
 * Configures a spring-damper coupling between two rigid bodies and pushes changes to an injected
 * UCInternalPDCoupling. Each Async setter updates the serialized field first and then awaits the
 * component. Async void wrappers exist for callers that cannot await. enableOnStart is the stored
 * setting: it is copied into couplingEnabled at registration and restored from saved state by
 * ApplyState.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using xde.unity.math;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Bodies/Xde Internal PD Coupling")]
    public class XdeInternalPDcoupling : XdeBehaviour, IXdeStateLoader
    {
        [Inject]
        UCInternalPDCoupling m_component;
        
        public XdeRigidBody targetRigidBody1;
        public XdeRigidBody targetRigidBody2;
        [Tooltip("position of spring end relative to body1")]
        [FormerlySerializedAs("offset")]
        public Displacement H_1c_1 = Displacement.identity;
        [Tooltip("position of spring end relative to body2")]
        public Displacement H_2c_2 = Displacement.identity;

        [Tooltip("Rotation stiffness")]
        public double kr;
        [Tooltip("Translation stiffness")]
        public double kt;
        [Tooltip("Rotation damping")]
        public double br;
        [Tooltip("Translation damping")]
        public double bt;

        [HideInInspector]
        [SerializeField]
        public bool enableOnStart = true;
        /// <summary>
        /// Live enabled state, separate from the serialized enableOnStart; it changes only in
        /// Register and EnableCouplingAsync.
        /// </summary>
        private bool couplingEnabled = false;

        [Inject]
        private void Register()
        {
            if (XdeBehaviour.EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            couplingEnabled = enableOnStart;
        }

        public UCInternalPDCoupling Component
        {
            get { return m_component; }
        }

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        /// <summary>
        /// Fills only targetRigidBody1, and only when it is empty, using an XdeRigidBody on the
        /// same GameObject. targetRigidBody2 is never filled here.
        /// </summary>
        void Reset()
        {
            if(targetRigidBody1 == null)
            {
                targetRigidBody1 = GetComponent<XdeRigidBody>();
            }
        }

        public bool CouplingEnabled
        {
            get { return couplingEnabled; }
        }

        public async void EnableCoupling(bool value)
        {
            await EnableCouplingAsync(value);
        }

        /// <summary>
        /// The flag is set before the await, so CouplingEnabled already reports the requested state
        /// while the call is pending or if it throws.
        /// </summary>
        public async Task EnableCouplingAsync(bool value)
        {
            couplingEnabled = value;
            if (value)
            {
                await m_component.EnableCoupling();
            }
            else
            {
                await m_component.DisableCoupling();
            }
        }

        /// <summary>
        /// The offsets are sent one after the other, body1 first. Because this is async void,
        /// failures do not reach the caller.
        /// </summary>
        public async void SetOffsets(Displacement offset1, Displacement offset2)
        {
            await SetOffsetBody1Async(offset1);
            await SetOffsetBody2Async(offset2);
        }

        public async void SetOffsetBody1(Displacement offset)
        {
            await SetOffsetBody1Async(offset);
        }

        /// <summary>
        /// The field keeps the Displacement as given. Only the copy sent to the component is passed
        /// through Displacementd.CastAndNormalize.
        /// </summary>
        public async Task SetOffsetBody1Async(Displacement offset)
        {
            H_1c_1 = offset;
            await m_component.SetOffset1(Displacementd.CastAndNormalize(H_1c_1));
        }

        public async void SetOffsetBody2(Displacement offset)
        {
            await SetOffsetBody2Async(offset);
        }

        public async Task SetOffsetBody2Async(Displacement offset)
        {
            H_2c_2 = offset;
            await m_component.SetOffset2(Displacementd.CastAndNormalize(H_2c_2));
        }

        public async void SetGains(double kt, double kr, double bt, double br)
        {
            await SetGainsAsync(kt, kr, bt, br);
        }

        /// <summary>
        /// The parameter order is kt, kr, bt, br, which differs from the field declaration order.
        /// The fields are stored even when m_component is null, in which case nothing is sent.
        /// </summary>
        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;
            if (m_component != null)
            {
                await m_component.SetGains(kt, kr, bt, br);
            }
        }

        /// <summary>
        /// Only a boxed bool is accepted. It changes enableOnStart, not the live couplingEnabled,
        /// and apply_velocity is ignored.
        /// </summary>
        public bool ApplyState(object o, bool apply_velocity)
        {
            if(o.GetType() == typeof(bool))
            {
                enableOnStart = (bool)o;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decodes one bool at offset, applies it, and returns the deserializer's result.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            bool b = false;
            int output = xde_types.xde_bool.deserialize(src, ref b, offset);

            ApplyState(b, apply_velocity);

            return output;
        }
    }
}
