/*
 * Rigid poses in float and double precision that map local points into a parent frame, compose,
 * invert, and move to and from Unity transforms. Displacement holds Unity's Vector3 and
 * Quaternion; Displacementd holds Vector3d and Quaterniond. Conversion between them goes through
 * CastAndNormalize, which normalizes the rotation. The implicit double-to-float conversion and
 * every Displacementd transform writer use that path, so those writers hand the transform a unit
 * rotation. Equality in both structs is exact, component by component.
 */
using System;
using UnityEngine;

namespace xde.unity.math
{
    /// <summary>
    /// Rigid pose in single precision: a rotation then a translation, mapping a local point p to
    /// position + rotation * p. Composition a * b applies b first.
    /// </summary>
    [Serializable]
    public struct Displacement
    {
        public Vector3 position;
        public Quaternion rotation;

        public Displacement(float px, float py, float pz, float qx, float qy, float qz, float qw)
        {
            position = new Vector3(px, py, pz);
            rotation = new Quaternion(qx, qy, qz, qw);
        }

        public Displacement(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// The rotation is the identity, so the pose is a pure translation.
        /// </summary>
        public Displacement(Vector3 position) : this(position, Quaternion.identity) { }

        public static Displacement identity { get { return new Displacement(Vector3.zero, Quaternion.identity); } }

        public Displacement inverse
        {
            get
            {
                // With r the inverse rotation, the inverse translation is r * -position. For
                // example, a position of (1,0,0) turned 90° about z gives r * (-1,0,0) = (0,1,0),
                // and d * d.inverse then has position (0,0,0) and the identity rotation.
                Quaternion r = Quaternion.Inverse(rotation);
                return new Displacement(r * -position, r);
            }
        }

        public static Displacement Inverse(Displacement d) { return d.inverse; }

        public static Displacement operator *(Displacement a, Displacement b)
        {
            // b's translation is rotated into a's frame before it is added. For a at (1,0,0)
            // turned 90° about z and b at (1,0,0) unrotated, the result sits at (1,1,0) with a's
            // rotation.
            return new Displacement(a.position + a.rotation * b.position, a.rotation * b.rotation);
        }

        /// <summary>
        /// Gives the same point as composing with a translation-only pose, without building one.
        /// </summary>
        public static Vector3 operator *(Displacement a, Vector3 p) { return a.position + a.rotation * p; }

        /// <summary>
        /// World reads the pose relative to the scene root and Local relative to the parent;
        /// neither normalizes the rotation.
        /// </summary>
        public static Displacement FromTransformWorld(Transform t) { return new Displacement(t.position, t.rotation); }
        public static Displacement FromTransformLocal(Transform t) { return new Displacement(t.localPosition, t.localRotation); }

        public void ToTransformWorld(Transform t)
        {
            t.position = position;
            t.rotation = rotation;
        }

        /// <summary>
        /// Has the same effect as ToTransformWorld.
        /// </summary>
        public void ToTransformWorldFast(Transform t) { ToTransformWorld(t); }

        public void ToTransformLocal(Transform t)
        {
            t.localPosition = position;
            t.localRotation = rotation;
        }

        /// <summary>
        /// Only a boxed Displacement can compare equal; any other type, including Displacementd,
        /// gives false.
        /// </summary>
        public override bool Equals(object o) { return o is Displacement && this == (Displacement)o; }
        public override int GetHashCode() { return position.GetHashCode() ^ (rotation.GetHashCode() << 2); }
        public static bool operator ==(Displacement l, Displacement r)
        {
            // The comparison is exact, with no tolerance. q and -q describe the same rotation yet
            // compare unequal, and a NaN component makes a pose unequal to itself.
            return l.position.x == r.position.x && l.position.y == r.position.y && l.position.z == r.position.z
                && l.rotation.x == r.rotation.x && l.rotation.y == r.rotation.y && l.rotation.z == r.rotation.z && l.rotation.w == r.rotation.w;
        }
        public static bool operator !=(Displacement l, Displacement r) { return !(l == r); }
        /// <summary>
        /// The position widens to double exactly, and the rotation is normalized on the way.
        /// </summary>
        public Displacementd CastAndNormalize() { return Displacementd.CastAndNormalize(this); }
    }

    /// <summary>
    /// Rigid pose in double precision, the server's pose type; same conventions as Displacement.
    /// </summary>
    [Serializable]
    public struct Displacementd
    {
        public Vector3d position;
        public Quaterniond rotation;

        public Displacementd(double px, double py, double pz, double qx, double qy, double qz, double qw)
        {
            position = new Vector3d(px, py, pz);
            rotation = new Quaterniond(qx, qy, qz, qw);
        }

        public Displacementd(Vector3d position, Quaterniond rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// new Vector3d() is the zero vector.
        /// </summary>
        public static Displacementd identity { get { return new Displacementd(new Vector3d(), Quaterniond.identity); } }

        public Displacementd inverse
        {
            get
            {
                // Quaterniond.Inverse divides the conjugate by the squared norm. The position is
                // negated after rotating, which equals rotating the negated position.
                Quaterniond r = Quaterniond.Inverse(rotation);
                Vector3d p = r * position;
                return new Displacementd(new Vector3d(-p.x, -p.y, -p.z), r);
            }
        }

        public static Displacementd Inverse(Displacementd d) { return d.inverse; }

        public static Displacementd operator *(Displacementd a, Displacementd b)
        {
            // The sum is written per component because Vector3d has no + operator; the composition
            // rule is the same as for Displacement.
            Vector3d p = a.rotation * b.position;
            return new Displacementd(new Vector3d(a.position.x + p.x, a.position.y + p.y, a.position.z + p.z), a.rotation * b.rotation);
        }

        public static Vector3d operator *(Displacementd a, Vector3d v)
        {
            Vector3d p = a.rotation * v;
            return new Vector3d(a.position.x + p.x, a.position.y + p.y, a.position.z + p.z);
        }

        /// <summary>
        /// The single-precision pose in double precision, its rotation normalized.
        /// </summary>
        public static Displacementd CastAndNormalize(Displacement d)
        {
            // The position widens exactly. The rotation converts to Quaterniond before Normalize,
            // so a zero quaternion becomes the identity.
            return new Displacementd(d.position, Quaterniond.Normalize(d.rotation));
        }

        /// <summary>
        /// The pose in single precision, its rotation normalized before the cast.
        /// </summary>
        public static Displacement CastAndNormalize(Displacementd d)
        {
            // Normalize runs in double precision, and then the implicit conversions narrow
            // position and rotation to float, which rounds large or finely resolved coordinates.
            return new Displacement(d.position, Quaterniond.Normalize(d.rotation));
        }
        /// <summary>
        /// Because the conversion is implicit, any Displacementd assigned to a Displacement goes
        /// through this normalization.
        /// </summary>
        public static implicit operator Displacement(Displacementd d) { return CastAndNormalize(d); }

        /// <summary>
        /// Reads the transform's float values and widens them without normalizing, unlike
        /// CastAndNormalize.
        /// </summary>
        public static Displacementd FromTransformWorld(Transform t) { return new Displacementd(t.position, t.rotation); }
        public static Displacementd FromTransformLocal(Transform t) { return new Displacementd(t.localPosition, t.localRotation); }

        /// <summary>
        /// Each writer first narrows through CastAndNormalize, so the transform receives a unit
        /// rotation; the Fast variant behaves the same as the plain one.
        /// </summary>
        public void ToTransformWorld(Transform t) { CastAndNormalize(this).ToTransformWorld(t); }
        public void ToTransformWorldFast(Transform t) { CastAndNormalize(this).ToTransformWorld(t); }
        public void ToTransformLocal(Transform t) { CastAndNormalize(this).ToTransformLocal(t); }

        public override bool Equals(object o) { return o is Displacementd && this == (Displacementd)o; }
        public override int GetHashCode() { return position.GetHashCode() ^ (rotation.GetHashCode() << 2); }
        /// <summary>
        /// Delegates to the exact component-wise == of Vector3d and Quaterniond.
        /// </summary>
        public static bool operator ==(Displacementd l, Displacementd r) { return l.position == r.position && l.rotation == r.rotation; }
        public static bool operator !=(Displacementd l, Displacementd r) { return !(l == r); }
    }
}
