/*
 * Describes one tracked hand: its id, side, confidence, palm, wrist and elbow positions, palm and
 * arm widths and its fingers, with equality over all nine fields in which the finger lists are
 * compared element by element.
 */
using System;
using System.Linq;

namespace xde_types
{

    public class leap_hand_data
    {
            public int hand_id;
            /// <summary>
            /// Part of equality, so identical readings from a left and a right hand are unequal.
            /// </summary>
            public bool is_left;
            public float confidence;
            public xde.unity.math.Displacement palm_position;
            public xde.unity.math.Displacement wrist_position;
            public xde.unity.math.Displacement elbow_position;
            public float palm_width;
            public float arm_width;
            /// <summary>
            /// Each finger nests its own bone list, so Equals here reaches down through every
            /// finger to every bone.
            /// </summary>
            public XSMList<leap_finger_data> fingers;
        public override bool Equals(object d)
        {
            return d is leap_hand_data && hand_id.Equals(((leap_hand_data)d).hand_id) && is_left.Equals(((leap_hand_data)d).is_left) && confidence.Equals(((leap_hand_data)d).confidence) && palm_position.Equals(((leap_hand_data)d).palm_position) && wrist_position.Equals(((leap_hand_data)d).wrist_position) && elbow_position.Equals(((leap_hand_data)d).elbow_position) && palm_width.Equals(((leap_hand_data)d).palm_width) && arm_width.Equals(((leap_hand_data)d).arm_width) && fingers.SequenceEqual(((leap_hand_data)d).fingers);
        }
        public override int GetHashCode()
        {
            // XOR of all nine field hashes; the leading 0 leaves the result unchanged.
            return 0 ^ hand_id.GetHashCode() ^ is_left.GetHashCode() ^ confidence.GetHashCode() ^ palm_position.GetHashCode() ^ wrist_position.GetHashCode() ^ elbow_position.GetHashCode() ^ palm_width.GetHashCode() ^ arm_width.GetHashCode() ^ fingers.GetHashCode();
        }
        public static bool operator ==(leap_hand_data l, leap_hand_data r)
        {
            // Null operands are handled first, so neither side's fields are read when one of them
            // is null.
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.hand_id == r.hand_id && l.is_left == r.is_left && l.confidence == r.confidence && l.palm_position == r.palm_position && l.wrist_position == r.wrist_position && l.elbow_position == r.elbow_position && l.palm_width == r.palm_width && l.arm_width == r.arm_width && (object)l.fingers == (object)r.fingers);
        }
        public static bool operator !=(leap_hand_data l, leap_hand_data r)
        {
            return !(l == r);
        }
}
}
