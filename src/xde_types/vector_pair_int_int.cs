/*
 * Holds a list of pair_int_int in data. Equals compares the two lists element by element with
 * SequenceEqual, while == passes both data lists to the list type's own == operator.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;

namespace xde_types
{
	public class vector_pair_int_int
	{
		public XSMList<pair_int_int> data;
		public override bool Equals (object d)
		{
			return d is vector_pair_int_int && data.SequenceEqual (((vector_pair_int_int)(d)).data)
			;
		}
		public override int GetHashCode ()
		{
			return 0 ^ data.GetHashCode ()
			;
		}
		public static bool operator == (vector_pair_int_int l, vector_pair_int_int r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.data == r.data
			;
		}
		public static bool operator != (vector_pair_int_int l, vector_pair_int_int r)
		{
			return !(l == r);
		}
	}
	
}
