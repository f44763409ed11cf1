using RalmeTor.Assembly;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Edits the target point of a placing or robot-move step: the settings live on the target's
    /// XdeAsbKeypoint (XdeAsbRobotKeypoint for a robot move) and, for unwelding, on the placing.
    /// </summary>
    public class TargetPointHandler
    {
        /// <summary>
        /// The plane of the two tolerance axes: XY is up and right, XZ right and forward, YZ
        /// forward and up.
        /// </summary>
        public enum Orientation
        {
            XY = 0,
            XZ,
            YZ
        }

        public TargetPointHandler(Transform p_partToPlace, Transform p_target, XdeAsbStep p_step)
        {
            PartToPlace = p_partToPlace;
            Target = p_target;
            Step = p_step;
        }

        public Transform PartToPlace { get; set; }
        public Transform Target { get; set; }
        public XdeAsbStep Step { get; set; }

        public XdeAsbKeypoint Keypoint => Target != null ? Target.GetComponent<XdeAsbKeypoint>() : null;

        private XdeAsbRobotKeypoint RobotKeypoint => Keypoint as XdeAsbRobotKeypoint;

        public bool IsRobotAction => Step is XdeAsbRobotMove || RobotKeypoint != null;

        public float LinearSpeed
        {
            get => RobotKeypoint != null ? RobotKeypoint.linearSpeed : 0f;
            set { if (RobotKeypoint != null) RobotKeypoint.linearSpeed = value; }
        }

        public float AngularSpeed
        {
            get => RobotKeypoint != null ? RobotKeypoint.angularSpeed : 0f;
            set { if (RobotKeypoint != null) RobotKeypoint.angularSpeed = value; }
        }

        public float Distance
        {
            get => Keypoint.distanceTolerance;
            set => Keypoint.distanceTolerance = value;
        }

        public Orientation MainAxis
        {
            get
            {
                switch (Keypoint.mainAxis)
                {
                    case XdeAsbKeypoint.MainAxis.UpAndRight: return Orientation.XY;
                    case XdeAsbKeypoint.MainAxis.RightAndForward: return Orientation.XZ;
                    default: return Orientation.YZ;
                }
            }
            set
            {
                switch (value)
                {
                    case Orientation.XY: Keypoint.mainAxis = XdeAsbKeypoint.MainAxis.UpAndRight; break;
                    case Orientation.XZ: Keypoint.mainAxis = XdeAsbKeypoint.MainAxis.RightAndForward; break;
                    default: Keypoint.mainAxis = XdeAsbKeypoint.MainAxis.ForwardAndUp; break;
                }
            }
        }

        public float Angle1
        {
            get => Keypoint.angleToleranceAxis1;
            set => Keypoint.angleToleranceAxis1 = value;
        }

        public bool Angle1Symmetry
        {
            get => Keypoint.symmetryToleranceAxis1;
            set => Keypoint.symmetryToleranceAxis1 = value;
        }

        public float Angle2
        {
            get => Keypoint.angleToleranceAxis2;
            set => Keypoint.angleToleranceAxis2 = value;
        }

        public bool Angle2Symmetry
        {
            get => Keypoint.symmetryToleranceAxis2;
            set => Keypoint.symmetryToleranceAxis2 = value;
        }

        public XdeAsbKeypoint.OrientationAlignment Alignment
        {
            get => Keypoint.orientationAlignment;
            set => Keypoint.orientationAlignment = value;
        }

        public XdeAsbKeypoint.Welding Welding
        {
            get => Keypoint.welding;
            set => Keypoint.welding = value;
        }

        /// <summary>
        /// The placed part snaps onto the target's position when reached.
        /// </summary>
        public bool SnapToTarget
        {
            get => Keypoint.positionAlignment != XdeAsbKeypoint.PositionAlignment.None;
            set => Keypoint.positionAlignment = value ? XdeAsbKeypoint.PositionAlignment.XYZ : XdeAsbKeypoint.PositionAlignment.None;
        }

        /// <summary>
        /// The body the placed part is welded to on the target; none leaves it unwelded.
        /// </summary>
        public Transform WeldTo
        {
            get => Keypoint.welding == XdeAsbKeypoint.Welding.Weld ? Keypoint.parent : null;
            set
            {
                Keypoint.setParentFromHierarchy = false;
                Keypoint.parent = value;
                Keypoint.welding = value != null ? XdeAsbKeypoint.Welding.Weld : XdeAsbKeypoint.Welding.None;
            }
        }

        /// <summary>
        /// The placing unwelds its parts before moving them.
        /// </summary>
        public bool PreUnfix
        {
            get => Step is XdeAsbPlacing l_placing && l_placing.unweldParts;
            set { if (Step is XdeAsbPlacing l_placing) l_placing.unweldParts = value; }
        }

        /// <summary>
        /// Gives a robot target the keypoint's own starting values.
        /// </summary>
        public void SetDefaultValues()
        {
            LinearSpeed = 0.1f;
            AngularSpeed = 90f;
            Distance = 0.05f;
            Angle1 = 15f;
            Angle2 = 15f;
            Angle1Symmetry = false;
            Angle2Symmetry = false;
            MainAxis = Orientation.YZ;
        }
    }
}
