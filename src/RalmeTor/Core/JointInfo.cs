using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Structure holding the joint info:
    /// parent : the body parent
    /// child : the child body
    /// frame : the frame of the joint
    /// axis : the axis of the joint
    /// center: the center of the joint
    /// </summary>
    public struct JointInfo
    {
        /// <summary>
        /// parent and child are the two bodies the joint links. axis and center are expressed
        /// relative to the joint frame.
        /// </summary>
        public XdeRigidBody parent;
        public XdeRigidBody child;
        public Transform frame;
        public Vector3 axis;
        public Vector3 center;
    }
}
