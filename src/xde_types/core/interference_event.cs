/*
 * Holds one interference record: two Int64 body values and an ordered list of Int64 mesh values.
 * Equals checks all three, with the meshes compared element by element. The == and != operators
 * deal with null operands before they look at any field.
 */
using System;
using System.Linq;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class interference_event
    {
        public Int64 body1;
        public Int64 body2;
        public XSMList<Int64> meshes;
        public override Boolean Equals(object v)
        {
            return v is interference_event && body1.Equals(((interference_event)v).body1) && body2.Equals(((interference_event)v).body2) && meshes.SequenceEqual(((interference_event)v).meshes);
        }

        public override Int32 GetHashCode()
        {
            // The two body values are combined with XOR, so swapping body1 and body2 gives the
            // same hash even though Equals tells the two events apart.
            Int32 hash = 0;
            hash = hash ^ body1.GetHashCode();
            hash = hash ^ body2.GetHashCode();
            // The hash uses the meshes contents in order, so events that are Equals hash the same.
            foreach (Int64 m in meshes)
            {
                hash = unchecked(hash * 31 + m.GetHashCode());
            }
            return hash;
        }

        public static Boolean operator==(interference_event l, interference_event r)
        {
            // Two null references compare equal. A null on only one side compares unequal. In
            // neither case are any fields read.
            if ((Object)l == null)
            {
                return (Object)r == null;
            }
            else if ((Object)r == null)
            {
                return false;
            }
            return true && l.body1 == r.body1 && l.body2 == r.body2 && l.meshes == r.meshes;
        }

        public static Boolean operator!=(interference_event l, interference_event r)
        {
            return !(l == r);
        }
    }
}
