/*
 * Describes one captured frame as an id and the bodies in it, with equality that checks the id and
 * then compares the body lists in order.
 */
using System;
using System.Linq;

namespace xde_types
{

    public class kinect_frame
    {
            public int frame_id;
            public XSMList<kinect_body_data> bodies;
        public override bool Equals(object d)
        {
            // Needs non-null bodies on both sides; each body pair goes through
            // kinect_body_data.Equals, which goes on to compare joints.
            return d is kinect_frame && frame_id.Equals(((kinect_frame)d).frame_id) && bodies.SequenceEqual(((kinect_frame)d).bodies);
        }
        public override int GetHashCode()
        {
            return 0 ^ frame_id.GetHashCode() ^ bodies.GetHashCode();
        }
        public static bool operator ==(kinect_frame l, kinect_frame r)
        {
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.frame_id == r.frame_id && (object)l.bodies == (object)r.bodies);
        }
        public static bool operator !=(kinect_frame l, kinect_frame r)
        {
            return !(l == r);
        }
}
}
