/*
 * Holds an ordered list of leak_B values with value equality: the list is compared and hashed
 * element by element. The == and != operators deal with null operands before the lists are
 * compared.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using almedor.serialization;
using almedor.serialization.msgpack;
using uint64_t = System.UInt64;
using byte_t = System.Byte;
using String = System.String;
using verb_t = System.Byte;

namespace xde_types.core
{
    public class leak_C
    {
        public XSMList<leak_B> BB;
        public override Boolean Equals(object v)
        {
            return v is leak_C && BB.SequenceEqual(((leak_C)v).BB);
        }

        /// <summary>
        /// Hashes the list contents element by element, consistent with Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            Int32 hash = 0;
            foreach (leak_B e in BB)
            {
                // EqualityComparer<leak_B>.Default gives 0 for a null element, so a null entry
                // counts as a zero hash. Multiplying by 31 before each add means the order of
                // elements changes the result.
                hash = unchecked(hash * 31 + EqualityComparer<leak_B>.Default.GetHashCode(e));
            }
            return hash;
        }

        public static Boolean operator==(leak_C l, leak_C r)
        {
            if ((Object)l == null)
            {
                return (Object)r == null;
            }
            else if ((Object)r == null)
            {
                return false;
            }
            return l.BB == r.BB;
        }

        public static Boolean operator!=(leak_C l, leak_C r)
        {
            return !(l == r);
        }
    }
}
