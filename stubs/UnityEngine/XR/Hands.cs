// Stand-in for Unity's XR Hands package and the subsystem registry it uses. No headset is present, so no hand
// subsystem is registered; a test may register one and feed it hands.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Pose
    {
        public Vector3 position;
        public Quaternion rotation;
        public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public static Pose identity => new Pose(Vector3.zero, Quaternion.identity);
    }

    public interface ISubsystem { bool running { get; } }

    public static class SubsystemManager
    {
        static readonly List<ISubsystem> s_Subsystems = new List<ISubsystem>();

        /// <summary>
        /// Unlike Unity, which lists subsystems created from their descriptors and has no public
        /// Register, only a subsystem passed here is listed.
        /// </summary>
        public static void Register(ISubsystem subsystem) { s_Subsystems.Add(subsystem); }

        public static void GetSubsystems<T>(List<T> subsystems) where T : ISubsystem
        {
            subsystems.Clear();
            foreach (ISubsystem s in s_Subsystems) if (s is T t) subsystems.Add(t);
        }
    }
}

namespace UnityEngine.SubsystemsImplementation
{
    public abstract class SubsystemWithProvider : ISubsystem
    {
        public bool running { get; protected set; }
        /// <summary>
        /// Start and Stop only set running here; Unity's also start and stop the provider.
        /// </summary>
        public void Start() { running = true; }
        public void Stop() { running = false; }
    }
}

namespace UnityEngine.XR.Hands
{
    public enum Handedness { Invalid, Left, Right }

    public enum XRHandJointID
    {
        Invalid, BeginMarker, Wrist = 1, Palm,
        ThumbMetacarpal, ThumbProximal, ThumbDistal, ThumbTip,
        IndexMetacarpal, IndexProximal, IndexIntermediate, IndexDistal, IndexTip,
        MiddleMetacarpal, MiddleProximal, MiddleIntermediate, MiddleDistal, MiddleTip,
        RingMetacarpal, RingProximal, RingIntermediate, RingDistal, RingTip,
        LittleMetacarpal, LittleProximal, LittleIntermediate, LittleDistal, LittleTip,
        EndMarker
    }

    public static class XRHandJointIDUtility
    {
        public static int ToIndex(this XRHandJointID id) { return (int)id - 1; }
        public static XRHandJointID FromIndex(int index) { return (XRHandJointID)(index + 1); }
    }

    public struct XRHandJoint
    {
        internal Pose m_Pose;
        internal bool m_HasPose;
        public XRHandJointID id { get; internal set; }
        public bool TryGetPose(out Pose pose) { pose = m_Pose; return m_HasPose; }
    }

    public struct XRHand
    {
        internal XRHandJoint[] m_Joints;
        public Handedness handedness { get; internal set; }
        public bool isTracked { get; internal set; }
        public Pose rootPose { get; internal set; }
        public XRHandJoint GetJoint(XRHandJointID id)
        {
            int i = id.ToIndex();
            return m_Joints != null && i >= 0 && i < m_Joints.Length ? m_Joints[i] : new XRHandJoint { id = id };
        }
    }

    public class XRHandSubsystem : SubsystemsImplementation.SubsystemWithProvider
    {
        [Flags]
        public enum UpdateSuccessFlags { None = 0, LeftHandRootPose = 1, LeftHandJoints = 2, RightHandRootPose = 4, RightHandJoints = 8, All = 15 }
        public enum UpdateType { Dynamic, BeforeRender }

        public XRHand leftHand { get; protected set; } = new XRHand { handedness = Handedness.Left };
        public XRHand rightHand { get; protected set; } = new XRHand { handedness = Handedness.Right };

        /// <summary>
        /// Nothing here raises these events; in Unity the subsystem raises them as it updates the
        /// hands.
        /// </summary>
        public event Action<XRHand> trackingAcquired;
        public event Action<XRHand> trackingLost;
        public event Action<XRHandSubsystem, UpdateSuccessFlags, UpdateType> updatedHands;
    }
}
