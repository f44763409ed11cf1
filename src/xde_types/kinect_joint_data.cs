/*
 * Describes one joint sample: the owning body's id, the joint's id, a position and an integer
 * tracking state, with value equality over all four fields.
 */
using System;

namespace xde_types
{

    public class kinect_joint_data
    {
            public int body_id;
            public int joint_id;
            public xde.unity.math.Displacement position;
            public int tracking_state;
        public override bool Equals(object d)
        {
            return d is kinect_joint_data && body_id.Equals(((kinect_joint_data)d).body_id) && joint_id.Equals(((kinect_joint_data)d).joint_id) && position.Equals(((kinect_joint_data)d).position) && tracking_state.Equals(((kinect_joint_data)d).tracking_state);
        }
        public override int GetHashCode()
        {
            // Combines the four field hashes by XOR; the leading 0 changes nothing since x ^ 0 =
            // x.
            return 0 ^ body_id.GetHashCode() ^ joint_id.GetHashCode() ^ position.GetHashCode() ^ tracking_state.GetHashCode();
        }
        public static bool operator ==(kinect_joint_data l, kinect_joint_data r)
        {
            // Null operands are settled first: both null is equal, one null is not, and no field
            // is read.
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.body_id == r.body_id && l.joint_id == r.joint_id && l.position == r.position && l.tracking_state == r.tracking_state);
        }
        public static bool operator !=(kinect_joint_data l, kinect_joint_data r)
        {
            return !(l == r);
        }
}
}
