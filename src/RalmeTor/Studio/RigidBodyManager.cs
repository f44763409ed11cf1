/*
 * Static helpers that read and write a part's physics components through its Transform. Get
 * fetches the component; a null part or a missing component makes getters return a default and
 * setters do nothing. Sliding-velocity and monitor components are added with
 * ScenarioManager.CreateComponent and removed with DestroyImmediate. For collision monitors,
 * changes of mode or target lists end in Refresh, which deletes the per-body contact and
 * interference monitors and creates them again for the current mode and targets.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Physical settings of a part edited from the application: its weight and mass, the sliding
    /// velocity of a conveyor part, and the collision monitor of a part that publishes its contacts.
    /// A part without the component concerned reads as default and ignores writes.
    /// </summary>
    public static class RigidBodyManager
    {
        /// <summary>
        /// Returns null for a null part, so callers' ?. and ?? fall back to false, 0 or
        /// Vector3.zero.
        /// </summary>
        static T Get<T>(Transform part) where T : Component => part != null ? part.GetComponent<T>() : null;

        #region weight and mass
        public static bool GetWeightEnabled(Transform part) => Get<XdeRigidBody>(part)?.WeightEnabled ?? false;

        /// <summary>
        /// Weight is switched through EnableWeight rather than a field; with no body, nothing is
        /// called.
        /// </summary>
        public static void SetWeightEnabled(Transform part, bool value) => Get<XdeRigidBody>(part)?.EnableWeight(value);

        /// <summary>
        /// mass is a double; a part without a rigid body reads 0.
        /// </summary>
        public static double GetMassValue(Transform part) => Get<XdeRigidBody>(part)?.mass ?? 0;

        public static void SetMassValue(Transform part, double value)
        {
            var body = Get<XdeRigidBody>(part);
            if (body != null) body.mass = value;
        }
        #endregion

        #region sliding velocity
        /// <summary>Gives the part's rigid body a sliding velocity (a conveyor), once.</summary>
        public static void AddSlidingVelocity(Transform part)
        {
            var body = Get<XdeRigidBody>(part);
            // Needs a rigid body to drive and never adds a second sliding component, so calling
            // twice leaves one.
            if (body == null || Get<XdeRigidBodySlidingVelocity>(part) != null) return;
            var sliding = (XdeRigidBodySlidingVelocity)ScenarioManager.CreateComponent(part.gameObject, typeof(XdeRigidBodySlidingVelocity));
            // The new component is tied to the part's own rigid body.
            sliding.targetBody = body;
        }

        public static void RemoveSlidingVelocity(Transform part)
        {
            var sliding = Get<XdeRigidBodySlidingVelocity>(part);
            // DestroyImmediate removes it at once, so a following Get in the same frame already
            // finds none.
            if (sliding != null) Object.DestroyImmediate(sliding);
        }

        public static float GetSlidingVelocity(Transform part) => Get<XdeRigidBodySlidingVelocity>(part)?.velocity ?? 0;

        /// <summary>
        /// Velocity goes through WriteVelocity, while the direction below is assigned directly as a
        /// field.
        /// </summary>
        public static void SetSlidingVelocity(Transform part, float value) => Get<XdeRigidBodySlidingVelocity>(part)?.WriteVelocity(value);

        public static Vector3 GetSlidingDirection(Transform part) => Get<XdeRigidBodySlidingVelocity>(part)?.direction ?? Vector3.zero;

        public static void SetSlidingDirection(Transform part, Vector3 value)
        {
            var sliding = Get<XdeRigidBodySlidingVelocity>(part);
            if (sliding != null) sliding.direction = value;
        }
        #endregion

        #region collision monitor
        public static XdeColliderMonitor CreateCollisionMonitor(Transform part)
        {
            return (XdeColliderMonitor)ScenarioManager.CreateComponent(part.gameObject, typeof(XdeColliderMonitor));
        }

        public static void RemoveCollisionMonitor(XdeColliderMonitor monitor)
        {
            if (monitor == null) return;
            // The per-body monitors on the same object are deleted first, so none outlive the
            // monitor they were built from.
            RemoveMonitors(monitor);
            Object.DestroyImmediate(monitor);
        }

        /// <summary>NONE when the monitor is off or missing.</summary>
        public static xde_types.core.collision_mode GetMonitorMode(XdeColliderMonitor monitor)
        {
            if (monitor == null || !monitor.enabled) return xde_types.core.collision_mode.NONE;
            // Any monitoring type other than Contacts reads as INTERFERENCE.
            return monitor.monitoring == XdeColliderMonitor.MonitoringType.Contacts ? xde_types.core.collision_mode.CONTACT : xde_types.core.collision_mode.INTERFERENCE;
        }

        public static void SetMonitorMode(XdeColliderMonitor monitor, xde_types.core.collision_mode mode)
        {
            if (monitor == null) return;
            // NONE only disables the monitor and keeps its last monitoring type; Refresh then
            // removes the per-body monitors and builds none while the monitor is disabled.
            monitor.enabled = mode != xde_types.core.collision_mode.NONE;
            if (mode != xde_types.core.collision_mode.NONE)
                monitor.monitoring = mode == xde_types.core.collision_mode.CONTACT ? XdeColliderMonitor.MonitoringType.Contacts : XdeColliderMonitor.MonitoringType.Interferences;
            Refresh(monitor);
        }

        public static bool GetDisplayAtStart(XdeColliderMonitor monitor) => monitor != null && monitor.displayAtStart;

        public static void EnableDisplayAtStart(XdeColliderMonitor monitor, bool value)
        {
            if (monitor != null) monitor.displayAtStart = value;
        }

        /// <summary>
        /// The monitored bodies (p_monitored) or the bodies they are watched against; a part
        /// without a rigid body is not added, nor one already there.
        /// </summary>
        public static void AddBodyTarget(XdeColliderMonitor monitor, Transform part, bool p_monitored)
        {
            var body = Get<XdeRigidBody>(part);
            if (monitor == null || body == null) return;
            // The list returned is the monitor's own bodies or otherBodies, so adding to it edits
            // the monitor directly.
            var targets = Targets(monitor, p_monitored);
            // A duplicate returns before Refresh, leaving the per-body monitors untouched.
            if (targets.Contains(body)) return;
            targets.Add(body);
            Refresh(monitor);
        }

        public static void RemoveBodyTarget(XdeColliderMonitor monitor, Transform part, bool p_monitored)
        {
            var body = Get<XdeRigidBody>(part);
            // Refresh runs only when List.Remove actually found and removed the body.
            if (monitor == null || body == null || !Targets(monitor, p_monitored).Remove(body)) return;
            Refresh(monitor);
        }

        public static void ClearTargets(XdeColliderMonitor monitor, bool p_monitored)
        {
            if (monitor == null) return;
            Targets(monitor, p_monitored).Clear();
            Refresh(monitor);
        }

        /// <summary>
        /// With no monitor, a new empty list is returned each call, so changes to it affect
        /// nothing.
        /// </summary>
        public static List<XdeRigidBody> GetOtherTargets(XdeColliderMonitor monitor) => monitor != null ? monitor.otherBodies : new List<XdeRigidBody>();

        /// <summary>
        /// true selects bodies, false selects otherBodies.
        /// </summary>
        static List<XdeRigidBody> Targets(XdeColliderMonitor monitor, bool p_monitored) => p_monitored ? monitor.bodies : monitor.otherBodies;

        static void RemoveMonitors(XdeColliderMonitor monitor)
        {
            // Both kinds are removed whatever the current mode, since the mode may have just
            // changed.
            foreach (var m in monitor.GetComponents<XdeContactsMonitor>()) Object.DestroyImmediate(m);
            foreach (var m in monitor.GetComponents<XdeInterferencesMonitor>()) Object.DestroyImmediate(m);
        }

        /// <summary>Rebuilds the monitor's per-body monitors on its current targets and mode.</summary>
        static void Refresh(XdeColliderMonitor monitor)
        {
            RemoveMonitors(monitor);
            // A disabled monitor is left with no per-body monitors at all.
            if (!monitor.enabled) return;
            if (monitor.monitoring == XdeColliderMonitor.MonitoringType.Contacts)
                monitor.CreateContactMonitors();
            else
                monitor.CreateInterferenceMonitors();
        }
        #endregion
    }
}
