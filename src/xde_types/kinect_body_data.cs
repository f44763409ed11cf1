/*
 * Describes one tracked body as an id and its joint records, with equality that checks the id and
 * then compares the joint lists element by element in order.
 */
using System;
using System.Linq;

namespace xde_types
{

    public class kinect_body_data
    {
            public int body_id;
            public XSMList<kinect_joint_data> joints;
        public override bool Equals(object d)
        {
            // Both objects must have non-null joints, since SequenceEqual throws on a null list;
            // each joint pair is compared by kinect_joint_data.Equals.
            return d is kinect_body_data && body_id.Equals(((kinect_body_data)d).body_id) && joints.SequenceEqual(((kinect_body_data)d).joints);
        }
        public override int GetHashCode()
        {
            return 0 ^ body_id.GetHashCode() ^ joints.GetHashCode();
        }
        public static bool operator ==(kinect_body_data l, kinect_body_data r)
        {
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.body_id == r.body_id && (object)l.joints == (object)r.joints);
        }
        public static bool operator !=(kinect_body_data l, kinect_body_data r)
        {
            return !(l == r);
        }
}
}
