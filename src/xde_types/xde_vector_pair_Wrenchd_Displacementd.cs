/*
 * Converts vector_pair_Wrenchd_Displacementd to and from the almedor msgpack form: a one-element
 * array wrapping an array of pairs, with each pair handled by xde_pair_Wrenchd_Displacementd. size
 * predicts what serialize writes, so a buffer can be sized first, and deserialize reverses
 * serialize. Write and Read do the same over a stream through Registry. The byte-array methods
 * return the bytes they covered, so callers advance their offset by that amount.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;
using almedor;
namespace xde_types {
public class xde_vector_pair_Wrenchd_Displacementd : almedor.serialization.msgpack.ISerializer<vector_pair_Wrenchd_Displacementd> {
public static int size(ref vector_pair_Wrenchd_Displacementd _value) {
	int dest_offset = 0;
	dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
	// A null list adds nothing beyond the outer header.
	if (_value.data != null) {
		{
			dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
			if (_value.data.Count > 0) {

				// With a fixed element length, one sample is multiplied, e.g. 4 elements of 20
				// bytes add 80; otherwise every element is measured.
				if (xde_pair_Wrenchd_Displacementd.fixedSize) {
					pair_Wrenchd_Displacementd _ref = _value.data[0];
					dest_offset += _value.data.Count * xde_pair_Wrenchd_Displacementd.size(ref _ref);
				} else {
					for (int i = 0; i < _value.data.Count; ++i) {
					pair_Wrenchd_Displacementd _ref = _value.data[i];
					dest_offset += xde_pair_Wrenchd_Displacementd.size(ref _ref);
					}
				}
			}
		}
	}
	return dest_offset;
}
public static int serialize(byte[] dest, vector_pair_Wrenchd_Displacementd value, int offset) {
	int d = 0;
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: 1, offset: offset + d);
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: value.data.Count, offset: offset + d);
	for (int i0 = 0; i0 < value.data.Count; i0 += 1) {
		d += xde_pair_Wrenchd_Displacementd.serialize( dest: dest, value:  value.data[i0], offset: offset + d);
	}
	return d;
}
public static int deserialize(byte[] src, ref vector_pair_Wrenchd_Displacementd _value, int offset) {
	int d = 0;
	int s = 0;
	// The outer header's count lands in s and is not checked.
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref s);
	int n_data = 0;
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref n_data);
	// Ensures slots 0 to n_data - 1 exist before Count is set. A missing list is built with
	// default elements, and a short one grows with only its new slots given defaults, so existing
	// elements are reused.
	if (_value.data == null) {
		_value.data = new XSMList<pair_Wrenchd_Displacementd>(n_data);
		for (int i= 0; i < n_data; i++) {
			_value.data[i] = xde_pair_Wrenchd_Displacementd.default_value();
		}
	} else if (_value.data.Capacity < n_data) {
		var capa_0 = _value.data.Capacity;
		_value.data.Capacity = n_data;
		for (int i= capa_0; i < n_data; i++) {
			_value.data[i] = xde_pair_Wrenchd_Displacementd.default_value();
	}
}
	_value.data.Count = n_data;
	for (int i1 = 0; i1 < n_data; i1 += 1) {
		// Decodes each element in place through a reference into the backing Data array.
		d += xde_pair_Wrenchd_Displacementd.deserialize( src: src, _value: ref _value.data.Data[i1], offset: offset + d);
	}
	return d;
}
public void Write(System.IO.Stream dest, vector_pair_Wrenchd_Displacementd value) {
	{
		xsm_headers.WriteArrayHeader(1, dest);
	}
	{
		Registry.Write<XSMList<pair_Wrenchd_Displacementd>>(dest, value.data);
	}
}
/// <summary>
/// value must already exist, since Registry fills its data field by reference.
/// </summary>
public void Read(System.IO.Stream src, ref vector_pair_Wrenchd_Displacementd value) {
	{
		xsm_headers.ReadArrayHeader(src);
	}
	{
		Registry.Read<XSMList<pair_Wrenchd_Displacementd>>(src, ref value.data);
	}
}
/// <summary>
/// False, so an enclosing size computation sums each instance instead of multiplying one.
/// </summary>
public static bool fixedSize { get { return false; } }
public vector_pair_Wrenchd_Displacementd DefaultValue() {
	return default_value();
}
/// <summary>
/// An empty, non-null list, so the default encodes as the outer header plus an empty list header.
/// </summary>
public static vector_pair_Wrenchd_Displacementd default_value(){
	var _value = new vector_pair_Wrenchd_Displacementd(){
		data	 = new XSMList<pair_Wrenchd_Displacementd>()
	};
	return _value;
}
/// <summary>
/// Always three random elements.
/// </summary>
public static vector_pair_Wrenchd_Displacementd random_value() {
	var _value = new vector_pair_Wrenchd_Displacementd();
	{
		int nmax = 3;
		_value.data = new XSMList<pair_Wrenchd_Displacementd>(nmax);
		for (int i= 0; i < nmax; i+= 1) {
			_value.data.Add(xde_pair_Wrenchd_Displacementd.random_value());
	}
	}
	return _value;
}
} /* xde_vector_pair_Wrenchd_Displacementd */
} /* xde_types */
