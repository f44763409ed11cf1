/*
 * Wraps a list of pair_int_string values. Equals checks the type, then compares elements in order
 * with SequenceEqual, while the hash code and == rely on the XSMList objects themselves.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;//.NETCore and .NETFramework have Marshal class
using System.Linq;
namespace xde_types {
public class vector_pair_int_string {
	public XSMList<pair_int_string> data;
	public override bool Equals(object _value) {
		return _value is vector_pair_int_string && this.data.SequenceEqual(((vector_pair_int_string)_value).data);
	}
	public override int GetHashCode() {
		return 0
				^ this.data.GetHashCode()
				;
	}
	public static bool operator ==(vector_pair_int_string l, vector_pair_int_string r) {
		// Both null is true, and a single null is false.
		if (object.ReferenceEquals(l, null))
			return object.ReferenceEquals(r, null);
		else if (object.ReferenceEquals(r, null))
			return false;
		else return l.data == r.data;

	}
	public static bool operator !=(vector_pair_int_string l, vector_pair_int_string r) {
		return !(l == r);
	}
}
} /* xde_types */
