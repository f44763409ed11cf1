/*
 * Stores extra maxVelocity and maxTorque values on a GameObject that has an XdeUnitJoint, with at
 * most one per object.
 */
using RalmeTor.Core;
using UnityEngine;

namespace RalmeTor.Robots
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(XdeUnitJoint))]
    public class XdeUnitJointAdditionalParameters : MonoBehaviour
    {
        public double maxVelocity;
        public double maxTorque;
    }

}
