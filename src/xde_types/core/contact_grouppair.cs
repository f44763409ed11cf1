/*
 * Holds two group ids and the list of body pairs between them, with equality and hashing over
 * those three fields.
 */
using System.Linq;
namespace xde_types.core
{
    ///<summary>
    ///  This type describes a group pair with a vector of body pairs.
    ///</summary>
    public class contact_grouppair
    {
        public int groupA;
        public int groupB;
        public XSMList<contact_bodypair> body_pairs;
        /// <summary>
        /// Compares body_pairs element by element through SequenceEqual, so two distinct lists
        /// holding equal pairs count as equal here.
        /// </summary>
        public override bool Equals(object d)
        {
            return
            d as contact_grouppair != null && groupA.Equals(((contact_grouppair)d).groupA) && groupB.Equals(((contact_grouppair)d).groupB) && body_pairs.SequenceEqual(((contact_grouppair)d).body_pairs);
        }
        public override int GetHashCode()
        {
            // XOR of field hashes. Because an int's hash is its value, groupA 1 with groupB 2
            // contributes the same 3 as groupA 2 with groupB 1.
            return 0 ^ groupA.GetHashCode() ^ groupB.GetHashCode() ^ body_pairs.GetHashCode();
        }
        public static bool operator ==(contact_grouppair l, contact_grouppair r)
        {
            if ((object)l == null) { return (object)r == null; }
            if ((object)r == null) { return false; }
            // body_pairs is compared by reference through the object casts, so distinct lists with
            // equal contents make this operator return false.
            return true && l.groupA == r.groupA && l.groupB == r.groupB && (System.Object) l.body_pairs == (System.Object) r.body_pairs;
        }
        public static bool operator !=(contact_grouppair l, contact_grouppair r)
        {
            return !(l == r);
        }
    }
}
