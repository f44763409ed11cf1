/*
 * Wraps an ordered list of interference_event values with value equality. Equals compares the
 * events pairwise and in order, using each event's own Equals. GetHashCode folds each event's hash
 * into a running total, so the order of events affects the result. The == and != operators deal
 * with null operands first.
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
    public class interference_list
    {
        public XSMList<interference_event> events;
        public override Boolean Equals(object v)
        {
            return v is interference_list && events.SequenceEqual(((interference_list)v).events);
        }

        public override Int32 GetHashCode()
        {
            Int32 hash = 0;
            // Hashes the events element by element, so instances that are Equals hash alike.
            foreach (interference_event e in events)
            {
                // A null entry adds 0, so a list holding a null event still gets a hash. With
                // event hashes 4 and 9 the result is (0*31+4)*31+9 = 133.
                hash = unchecked(hash * 31 + ((Object)e == null ? 0 : e.GetHashCode()));
            }
            return hash;
        }

        public static Boolean operator==(interference_list l, interference_list r)
        {
            if ((Object)l == null)
            {
                return (Object)r == null;
            }
            else if ((Object)r == null)
            {
                return false;
            }
            return l.events == r.events;
        }

        public static Boolean operator!=(interference_list l, interference_list r)
        {
            return !(l == r);
        }
    }
}
