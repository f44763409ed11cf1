/*
 * Joint that welds a body to a parent through an injected UCWeldableJoint and its client
 * component. Most operations come as a fire-and-forget void form and an awaitable Task form, some
 * also as coroutines. When the client component does not exist yet, weld, unweld and automatic
 * welding requests are only recorded in fields, while positioning and velocity calls do nothing.
 * It also saves and restores its weld state and parent body for state snapshots, and builds a
 * separate component for editor resolution.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using xde.unity.math;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core {
    [AddComponentMenu("XDE/Joints/Xde Weldable joint")]
    public class XdeWeldableJoint : XdeJoint, IXdeStateSaver, IXdeStateLoader, IXdeEditorBehaviour {
        [Inject]
        private UCWeldableJoint m_component;

        /// <summary>
        /// Holds the requested weld state while no client component exists; ApplyState also writes
        /// it, and WeldedAsync returns it in that case.
        /// </summary>
        public bool weldAtStart = false;
        public bool automaticWelding = false;
        public bool useDamping = false;
        public double translationDamping = 0;
        public double rotationDamping = 0;
        /// <summary>
        /// Written by ApplyState when velocities are applied.
        /// </summary>
        public Twist initialVelocity;

        [Inject]
        private void Register() {
            // Registers with the component and hands it to the base joint's Register, only for
            // behaviours enabled in the hierarchy.
            if (EnabledInHierarchy(this)) {
                m_component.RegisterBehaviour(this);
                base.Register(m_component);
            }
        }

        public UCWeldableJoint Component { get { return m_component; } }

        private void Reset() {
            base.Reset();
        }

        #region Welding

        /// <summary>
        /// Welds the joint.
        /// </summary>
        public async void Weld() {
            await WeldAsync();
        }

        /// <summary>
        /// Asynchronous task for welding the joint.
        /// </summary>
        public async Task<bool> WeldAsync() {
            // Without a client component the weld is recorded in weldAtStart and reported as done.
            if (HasComponent) {
                return await m_component.WeldAsync();
            } else {
                weldAtStart = true;
                return true;
            }
        }

        /// <summary>
        /// Coroutine for welding the joint.
        /// </summary>
        public IEnumerator WeldCoroutine() {
            // Needs m_component and its ClientComponent to exist.
            yield return m_component.ClientComponent.call_weldAsync();
        }
        #endregion

        #region Unwelding

        /// <summary>
        /// Unwelds the joint.
        /// </summary>
        public async void Unweld() {
            await UnweldAsync();
        }

        /// <summary>
        /// Asynchronous task for unwelding the joint.
        /// </summary>
        public async Task<bool> UnweldAsync() {
            if (HasComponent) {
                // Without a client component the unweld clears weldAtStart and reports success.
                return await m_component.UnweldAsync();
            } else {
                weldAtStart = false;
                return true;
            }
        }

        /// <summary>
        /// Coroutine for unwelding the joint.
        /// </summary>
        public IEnumerator UnweldCoroutine() {
            if (HasComponent) {
                yield return m_component.ClientComponent.call_unweldAsync();
            }
            // Ends by yielding true whether or not a call was made.
            yield return true;
        }
        #endregion

        /// <summary>
        /// Asynchronous task which returns whether the joint is welded.
        /// </summary>
        public async Task<bool> WeldedAsync() {
            if (HasComponent) {
                // Without a client component the recorded request is returned.
                return await m_component.WeldedAsync();
            } else {
                return weldAtStart;
            }
        }

        #region Reweld
        public async void Reweld(XdeRigidBody rb) {
            await ReweldAsync(rb);
        }

        /// <summary>
        /// Asynchronous task for reweld
        /// </summary>
        public async Task ReweldAsync(XdeRigidBody rb) {
            bool success = HasComponent;
            // parentBody changes only when the component exists and the reweld call returns true;
            // otherwise the old parent stays.
            if (success) success = await m_component.ReweldAsync(rb);
            if (success) parentBody = rb;
        }

        /// <summary>
        /// Coroutine for reweld
        /// </summary>
        public IEnumerator ReweldCoroutine(XdeRigidBody rb) {
            // Passes the id of the body's client Body, so rb.Component must already exist and be a
            // Body.
            yield return m_component.ClientComponent.call_reweldAsync(((Body)rb.Component).getId());
        }
        #endregion

        #region setParent
        public async void SetParent(XdeRigidBody rb) {
            await SetParentAsync(rb);
        }

        public async Task SetParentAsync(XdeRigidBody rb) {
            bool success = HasComponent;
            // Same rule as ReweldAsync: parentBody follows only a successful call.
            if (success) success = await m_component.SetParentAsync(rb);
            if (success) parentBody = rb;
        }
        #endregion

        #region setAutomaticWeldingEnabled
        public async void SetAutomaticWeldingEnabled(bool value) {
            await SetAutomaticWeldingEnabledAsync(value);
        }

        public async Task SetAutomaticWeldingEnabledAsync(bool value) {
            bool success = HasComponent;
            // Without a client component the value is just stored; with one it is stored only if
            // the remote call returns true.
            if (!success) {
                automaticWelding = value;
            }
            else if (await m_component.SetAutomaticWeldingEnabledAsync(value)) {
                automaticWelding = value;
            }
        }
        #endregion

        #region setPosition
        public async void SetPosition(Displacement value) {
            await SetPositionAsync(value);
        }

        public async Task SetPositionAsync(Displacement value) {
            // Skipped without a client component; the single-precision Displacement goes through
            // Displacementd.CastAndNormalize first.
            if (HasComponent) {
                await m_component.ClientComponent.call_setPositionAsync(Displacementd.CastAndNormalize(value));
            }
        }

        public async Task SetPositionAsync(Displacementd value) {
            if (HasComponent) {
                // Double-precision overload passed straight to the client call.
                await m_component.ClientComponent.call_setPositionAsync(value);
            }
        }
        #endregion

        #region SetRelativePosition
        public async void SetRelativePosition(Displacement value) {
            await SetRelativePositionAsync(value);
        }

        public async Task SetRelativePositionAsync(Displacement value) {
            if (HasComponent) {
                // Converted the same way as SetPositionAsync before the relative move.
                await m_component.ClientComponent.call_setRelativePositionAsync(Displacementd.CastAndNormalize(value));
            }
        }
        #endregion

        #region setVelocity
        public async void SetVelocity(Twist value) {
            await SetVelocityAsync(value);
        }

        public async Task SetVelocityAsync(Twist value) {
            // Skipped without a client component.
            if (HasComponent) {
                await m_component.ClientComponent.call_setVelocityAsync(value);
            }
        }
        #endregion

        /// <summary>
        /// False when injection did not happen or the client component is not created yet; the
        /// fallbacks in the Task methods above depend on it.
        /// </summary>
        private bool HasComponent { get { return !(m_component == null || m_component.ClientComponent == null); } }

        #region State
        public bool ApplyState(object o, bool apply_velocity) {
            // Exact runtime type match; any other object leaves the joint unchanged and returns
            // false.
            if (o.GetType() == typeof(xde_types.core.weld_joint_state)) {
                var s = (xde_types.core.weld_joint_state)o;
                // Only the recorded weld state changes here; the client component is not called.
                weldAtStart = s.welded;
                if (apply_velocity) {
                    this.initialVelocity = s.velocity;
                }
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocities) {
            xde_types.core.weld_joint_state weldedState = xde_types.core.xde_weld_joint_state.default_value();
            // Starts from the default state, reads from offset and returns the offset just past
            // the data read, where the next entry begins.
            int currentOffset = xde_types.core.xde_weld_joint_state.deserialize(src, ref weldedState, offset);
            ApplyState(weldedState, apply_velocities);
            return currentOffset;
        }

        public byte[] SaveState() {
            // Saves the parent's Unity instance id, or 0 for no parent; instance ids hold only
            // within the running session.
            int buf = parentBody != null ? parentBody.GetInstanceID() : 0;
            // Buffer sized by xde_int for this single value.
            byte[] res = new byte[xde_types.xde_int.size(ref buf)];
            xde_types.xde_int.serialize(res, buf, 0);
            return res;
        }

        public int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity) {
            int buf = 0;
            var currentOffset = xde_types.xde_int.deserialize(src, ref buf, offset);
            // 0 means no parent, matching SaveState.
            if (buf == 0) {
                parentBody = null;
            }
            else {
                // Scans every XdeRigidBody in the scene for the saved instance id.
                var xdeBodies = FindObjectsOfType<XdeRigidBody>();
                foreach (XdeRigidBody xdeBody in xdeBodies) {
                    if (xdeBody.GetInstanceID() == buf)
                        parentBody = xdeBody;
                }
                if (parentBody == null) {
                    Debug.LogWarning("Tried to find parent body of weldable joint when loading state but failed", this);
                }
            }
            return currentOffset;
        }
        #endregion

        /// <summary>
        /// Editor-resolve component, separate from the injected m_component.
        /// </summary>
        private UCWeldableJoint m_component_for_resolve;
        public UCWeldableJoint ComponentForResolve { get { return m_component_for_resolve; } }
        /// <summary>
        /// Valid only after GetComponentForResolve has created the component.
        /// </summary>
        public override xde.client.IClientComponent GetClientComponentForResolve() { return m_component_for_resolve.ClientComponent; }
        public IUnityEditorComponent GetComponentForResolve() {
            // Each call replaces any earlier resolve component with a new one registered to this
            // joint.
            m_component_for_resolve = new UCWeldableJoint();
            m_component_for_resolve.RegisterBehaviour(this);
            return m_component_for_resolve;
        }
    }
}
