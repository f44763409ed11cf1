/*
 * Wraps a list of pair_ref_int values. Equals checks the type, then compares elements pairwise
 * with SequenceEqual, while the hash code and == rely on the XSMList objects themselves.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;//.NETCore and .NETFramework have Marshal class
using System.Linq;
namespace xde_types {
public class vector_pair_ref_int {
	public XSMList<pair_ref_int> data;
	public override bool Equals(object _value) {
		return _value is vector_pair_ref_int && this.data.SequenceEqual(((vector_pair_ref_int)_value).data);
	}
	public override int GetHashCode() {
		return 0
				^ this.data.GetHashCode()
				;
	}
	public static bool operator ==(vector_pair_ref_int l, vector_pair_ref_int r) {
		// Both null is true, and a single null is false.
		if (object.ReferenceEquals(l, null))
			return object.ReferenceEquals(r, null);
		else if (object.ReferenceEquals(r, null))
			return false;
		else return l.data == r.data;

	}
	public static bool operator !=(vector_pair_ref_int l, vector_pair_ref_int r) {
		return !(l == r);
	}
}
} /* xde_types */
