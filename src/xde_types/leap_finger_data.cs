/*
 * Describes one finger of a tracked hand by hand and finger ids plus its ordered bone list; Equals
 * compares the ids, then the bones pair by pair with leap_bone_data.Equals.
 */
using System;
using System.Linq;

namespace xde_types
{

    public class leap_finger_data
    {
            public int hand_id;
            public int finger_id;
            public XSMList<leap_bone_data> bones;
        public override bool Equals(object d)
        {
            // Order matters: the same bones in another order are unequal, and a null bones list on
            // either side makes SequenceEqual throw.
            return d is leap_finger_data && hand_id.Equals(((leap_finger_data)d).hand_id) && finger_id.Equals(((leap_finger_data)d).finger_id) && bones.SequenceEqual(((leap_finger_data)d).bones);
        }
        public override int GetHashCode()
        {
            return 0 ^ hand_id.GetHashCode() ^ finger_id.GetHashCode() ^ bones.GetHashCode();
        }
        public static bool operator ==(leap_finger_data l, leap_finger_data r)
        {
            if ((object)l == null)
                return ((object)r == null);
            else if ((object)r == null)
                return false;

            return (true && l.hand_id == r.hand_id && l.finger_id == r.finger_id && (object)l.bones == (object)r.bones);
        }
        public static bool operator !=(leap_finger_data l, leap_finger_data r)
        {
            return !(l == r);
        }
}
}
