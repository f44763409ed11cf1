using System;
using UnityEngine;
using RalmeTor.Core;
using xde.unity.math;
using xde_types;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Trackers of the scene: a tracker is an OpenVR device (player id, device type, sensor id) on a
    /// part that is not simulated, and its manips are the position based manipulators on that part
    /// that drive a simulated body from the device, each with the offset between the device and the
    /// body. TrackerChanged tells the dialogs when a tracker is added, changed or removed.
    /// </summary>
    public class TrackerManager : MonoBehaviour
    {
        public event Action TrackerChanged;

        public static bool IsTrackerValid(Transform p_target)
        {
            return p_target != null && p_target.GetComponent<XdeOpenVRDevice>() != null;
        }

        public static int GetTrackerPlayerId(Transform p_target)
        {
            return IsTrackerValid(p_target) ? p_target.GetComponent<XdeOpenVRDevice>().userId : 0;
        }

        public static openvr_device GetTrackerType(Transform p_target)
        {
            return IsTrackerValid(p_target) ? p_target.GetComponent<XdeOpenVRDevice>().type : default(openvr_device);
        }

        public static int GetTrackerSensorId(Transform p_target)
        {
            return IsTrackerValid(p_target) ? p_target.GetComponent<XdeOpenVRDevice>().trackerId : 0;
        }

        public static int GetTrackerManipCount(Transform p_target)
        {
            return IsTrackerValid(p_target) ? p_target.GetComponents<XdePositionBasedManipulator>().Length : 0;
        }

        /// <summary>
        /// A manip is valid once it drives a body.
        /// </summary>
        public static bool IsTrackerManipValid(Transform p_target, int p_manipId)
        {
            return GetTrackerManipBody(p_target, p_manipId) != null;
        }

        public static Transform GetTrackerManipBody(Transform p_target, int p_manipId)
        {
            XdePositionBasedManipulator manip = GetManip(p_target, p_manipId);
            return manip != null && manip.targetRigidBody != null ? manip.targetRigidBody.transform : null;
        }

        public static Displacement GetTrackerManipOffset(Transform p_target, int p_manipId)
        {
            XdePositionBasedManipulator manip = GetManip(p_target, p_manipId);
            return manip != null ? manip.offset : Displacement.identity;
        }

        private static XdePositionBasedManipulator GetManip(Transform p_target, int p_manipId)
        {
            if (!IsTrackerValid(p_target))
                return null;
            XdePositionBasedManipulator[] manips = p_target.GetComponents<XdePositionBasedManipulator>();
            return p_manipId >= 0 && p_manipId < manips.Length ? manips[p_manipId] : null;
        }

        /// <summary>
        /// A new object carrying a tracker, under the scene objects.
        /// </summary>
        public Transform CreateTracker(Transform p_parent)
        {
            GameObject tracker = new GameObject("Tracker");
            tracker.transform.SetParent(p_parent, false);
            AddTrackerToTarget(tracker.transform);
            return tracker.transform;
        }

        /// <summary>
        /// Only a part that is not simulated can carry a tracker.
        /// </summary>
        public void AddTrackerToTarget(Transform p_target)
        {
            if (p_target == null || IsTrackerValid(p_target) || KinematicsManager.IsPartPhysicalized(p_target))
                return;
            p_target.gameObject.AddComponent<XdeOpenVRDevice>().type = openvr_device.tracker_id;
            TrackerChanged?.Invoke();
        }

        /// <summary>
        /// The manips go with the tracker.
        /// </summary>
        public void RemoveTrackerFromTarget(Transform p_target)
        {
            if (!IsTrackerValid(p_target))
                return;
            foreach (XdePositionBasedManipulator manip in p_target.GetComponents<XdePositionBasedManipulator>())
                DestroyImmediate(manip);
            DestroyImmediate(p_target.GetComponent<XdeOpenVRDevice>());
            TrackerChanged?.Invoke();
        }

        public void SetTargetTrackerPlayerId(Transform p_target, int p_playerId)
        {
            if (!IsTrackerValid(p_target))
                return;
            p_target.GetComponent<XdeOpenVRDevice>().userId = p_playerId;
            TrackerChanged?.Invoke();
        }

        public void SetTargetTrackerType(Transform p_target, openvr_device p_type)
        {
            if (!IsTrackerValid(p_target))
                return;
            p_target.GetComponent<XdeOpenVRDevice>().type = p_type;
            TrackerChanged?.Invoke();
        }

        public void SetTargetTrackerSensorId(Transform p_target, int p_sensorId)
        {
            if (!IsTrackerValid(p_target))
                return;
            p_target.GetComponent<XdeOpenVRDevice>().trackerId = p_sensorId;
            TrackerChanged?.Invoke();
        }

        /// <summary>
        /// Sets the body the manip drives; the id one past the last manip adds a manip. A body that is
        /// not simulated leaves the manip without a body.
        /// </summary>
        public void SetTargetTrackerManipBody(Transform p_target, Transform p_body, int p_manipId)
        {
            if (!IsTrackerValid(p_target))
                return;
            XdePositionBasedManipulator manip = GetManip(p_target, p_manipId);
            if (manip == null)
            {
                if (p_manipId != GetTrackerManipCount(p_target))
                    return;
                manip = p_target.gameObject.AddComponent<XdePositionBasedManipulator>();
                manip.device = p_target.GetComponent<XdeOpenVRDevice>();
            }
            manip.targetRigidBody = p_body != null ? p_body.GetComponent<XdeRigidBody>() : null;
            TrackerChanged?.Invoke();
        }

        public void SetTargetTrackerManipOffset(Transform p_target, int p_manipId, Displacement p_offset)
        {
            XdePositionBasedManipulator manip = GetManip(p_target, p_manipId);
            if (manip == null)
                return;
            manip.offset = p_offset;
            manip.computeOffsetOnAttach = false;
            TrackerChanged?.Invoke();
        }

        /// <summary>
        /// The offset that keeps the body where it is relative to the tracker: the body's pose in the
        /// tracker's frame.
        /// </summary>
        public void ComputeTargetTrackerManipOffset(Transform p_target, int p_manipId)
        {
            Transform body = GetTrackerManipBody(p_target, p_manipId);
            if (body == null)
                return;
            SetTargetTrackerManipOffset(p_target, p_manipId, Displacement.FromTransformWorld(p_target).inverse * Displacement.FromTransformWorld(body));
        }

        public void RemoveTargetTrackerManip(Transform p_target, int p_manipId)
        {
            XdePositionBasedManipulator manip = GetManip(p_target, p_manipId);
            if (manip == null)
                return;
            DestroyImmediate(manip);
            TrackerChanged?.Invoke();
        }
    }
}
