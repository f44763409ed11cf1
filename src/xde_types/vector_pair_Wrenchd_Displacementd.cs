/*
 * Holds a list of pair_Wrenchd_Displacementd values and defines equality for it. Equals compares
 * the two lists element by element in order, while the hash code and the == operator defer to the
 * XSMList objects themselves.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;//.NETCore and .NETFramework have Marshal class
using System.Linq;
namespace xde_types {
public class vector_pair_Wrenchd_Displacementd {
	public XSMList<pair_Wrenchd_Displacementd> data;
	public override bool Equals(object _value) {
		return _value is vector_pair_Wrenchd_Displacementd && this.data.SequenceEqual(((vector_pair_Wrenchd_Displacementd)_value).data);
	}
	public override int GetHashCode() {
		return 0
				^ this.data.GetHashCode()
				;
	}
	public static bool operator ==(vector_pair_Wrenchd_Displacementd l, vector_pair_Wrenchd_Displacementd r) {
		// Two null references are equal, and one null against a non-null is unequal.
		if (object.ReferenceEquals(l, null))
			return object.ReferenceEquals(r, null);
		else if (object.ReferenceEquals(r, null))
			return false;
		else return l.data == r.data;

	}
	public static bool operator !=(vector_pair_Wrenchd_Displacementd l, vector_pair_Wrenchd_Displacementd r) {
		return !(l == r);
	}
}
} /* xde_types */
