/*
 * Describes one bone of a tracked finger, identified by hand, finger and bone ids, with the
 * position of its next joint, its width and its length, and value equality over all six fields.
 */
using System;

namespace xde_types
{

    public class leap_bone_data
    {
            public int hand_id;
            public int finger_id;
            public int bone_id;
            public xde.unity.math.Displacement next_joint;
            public float width;
            public float length;
        public override bool Equals(object d)
        {
            // Floats are compared exactly with no tolerance, so widths of 1.0f and 1.0000001f make
            // two bones unequal.
            return d is leap_bone_data && hand_id.Equals(((leap_bone_data)d).hand_id) && finger_id.Equals(((leap_bone_data)d).finger_id) && bone_id.Equals(((leap_bone_data)d).bone_id) && next_joint.Equals(((leap_bone_data)d).next_joint) && width.Equals(((leap_bone_data)d).width) && length.Equals(((leap_bone_data)d).length);
        }
        public override int GetHashCode()
        {
            return 0 ^ hand_id.GetHashCode() ^ finger_id.GetHashCode() ^ bone_id.GetHashCode() ^ next_joint.GetHashCode() ^ width.GetHashCode() ^ length.GetHashCode();
        }
        public static bool operator ==(leap_bone_data l, leap_bone_data r)
        {
            // Both null is equal; one null is unequal, and no field is read in that case.
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.hand_id == r.hand_id && l.finger_id == r.finger_id && l.bone_id == r.bone_id && l.next_joint == r.next_joint && l.width == r.width && l.length == r.length);
        }
        public static bool operator !=(leap_bone_data l, leap_bone_data r)
        {
            return !(l == r);
        }
}
}
