/*
 * Rigid-body velocity and force screws, each a pair of 3D vectors with the rotational part first,
 * in float and double precision. The float structs Twist and Wrench add constructors and exact
 * component-wise equality. Twistd and Wrenchd are bare field holders with no constructor,
 * conversion or equality operator, so they start at zero and compare through the default struct
 * Equals.
 */
using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// Rigid-body velocity: angular velocity (rad/s) then linear velocity, in single precision.
    /// </summary>
    [Serializable]
    public struct Twist
    {
        public Vector3 angularVelocity;
        public Vector3 linearVelocity;

        /// <summary>
        /// The arguments follow the field order: the three angular components, then the three
        /// linear ones.
        /// </summary>
        public Twist(float rx, float ry, float rz, float vx, float vy, float vz)
        {
            angularVelocity = new Vector3(rx, ry, rz);
            linearVelocity = new Vector3(vx, vy, vz);
        }

        public Twist(Vector3 angularVelocity, Vector3 linearVelocity)
        {
            this.angularVelocity = angularVelocity;
            this.linearVelocity = linearVelocity;
        }

        /// <summary>
        /// Only a boxed Twist can be equal; a Wrench holding the same numbers gives false.
        /// </summary>
        public override bool Equals(object o) { return o is Twist && this == (Twist)o; }
        public override int GetHashCode() { return angularVelocity.GetHashCode() ^ (linearVelocity.GetHashCode() << 2); }
        public static bool operator ==(Twist l, Twist r)
        {
            // Uses exact float comparison. 0 and -0 compare equal, while a NaN component makes a
            // twist unequal to itself, and Equals follows the same rule.
            return l.angularVelocity.x == r.angularVelocity.x && l.angularVelocity.y == r.angularVelocity.y && l.angularVelocity.z == r.angularVelocity.z
                && l.linearVelocity.x == r.linearVelocity.x && l.linearVelocity.y == r.linearVelocity.y && l.linearVelocity.z == r.linearVelocity.z;
        }
        public static bool operator !=(Twist l, Twist r) { return !(l == r); }
    }

    /// <summary>
    /// Twist in double precision.
    /// </summary>
    [Serializable]
    public struct Twistd
    {
        /// <summary>
        /// With no constructor, new Twistd() or default is zero velocity.
        /// </summary>
        public Vector3d angularVelocity;
        public Vector3d linearVelocity;
    }

    /// <summary>
    /// Force screw: torque then force, in single precision.
    /// </summary>
    [Serializable]
    public struct Wrench
    {
        public Vector3 torque;
        public Vector3 force;

        /// <summary>
        /// Torque components come first, matching the field order and the angular-first layout of
        /// Twist.
        /// </summary>
        public Wrench(float tx, float ty, float tz, float fx, float fy, float fz)
        {
            torque = new Vector3(tx, ty, tz);
            force = new Vector3(fx, fy, fz);
        }

        public Wrench(Vector3 torque, Vector3 force)
        {
            this.torque = torque;
            this.force = force;
        }

        public override bool Equals(object o) { return o is Wrench && this == (Wrench)o; }
        public override int GetHashCode() { return torque.GetHashCode() ^ (force.GetHashCode() << 2); }
        public static bool operator ==(Wrench l, Wrench r)
        {
            // Uses the same exact rule as Twist, comparing torque before force.
            return l.torque.x == r.torque.x && l.torque.y == r.torque.y && l.torque.z == r.torque.z
                && l.force.x == r.force.x && l.force.y == r.force.y && l.force.z == r.force.z;
        }
        public static bool operator !=(Wrench l, Wrench r) { return !(l == r); }
    }

    /// <summary>
    /// Wrench in double precision.
    /// </summary>
    [Serializable]
    public struct Wrenchd
    {
        /// <summary>
        /// Like Twistd, plain data without operators; its default is zero torque and force.
        /// </summary>
        public Vector3d torque;
        public Vector3d force;
    }
}
