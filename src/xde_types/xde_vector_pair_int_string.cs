/*
 * Serializes vector_pair_int_string as a one-element msgpack array containing an array of pairs,
 * each pair handled by xde_pair_int_string. size must match serialize byte for byte, so a buffer
 * can be sized first, and deserialize reads it back. Write and Read cover streams through
 * Registry. The byte-array methods return the bytes used, so callers advance their offset.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;
using almedor;
namespace xde_types {
public class xde_vector_pair_int_string : almedor.serialization.msgpack.ISerializer<vector_pair_int_string> {
public static int size(ref vector_pair_int_string _value) {
	int dest_offset = 0;
	dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
	// With a null list, only the outer header is counted.
	if (_value.data != null) {
		{
			dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
			if (_value.data.Count > 0) {

				// For fixed-length pairs, one sample times Count, e.g. 2 pairs of 15 bytes give
				// 30; otherwise each pair is measured.
				if (xde_pair_int_string.fixedSize) {
					pair_int_string _ref = _value.data[0];
					dest_offset += _value.data.Count * xde_pair_int_string.size(ref _ref);
				} else {
					for (int i = 0; i < _value.data.Count; ++i) {
					pair_int_string _ref = _value.data[i];
					dest_offset += xde_pair_int_string.size(ref _ref);
					}
				}
			}
		}
	}
	return dest_offset;
}
public static int serialize(byte[] dest, vector_pair_int_string value, int offset) {
	int d = 0;
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: 1, offset: offset + d);
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: value.data.Count, offset: offset + d);
	for (int i0 = 0; i0 < value.data.Count; i0 += 1) {
		d += xde_pair_int_string.serialize( dest: dest, value:  value.data[i0], offset: offset + d);
	}
	return d;
}
public static int deserialize(byte[] src, ref vector_pair_int_string _value, int offset) {
	int d = 0;
	int s = 0;
	// The outer header's count goes into s and is not checked.
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref s);
	int n_data = 0;
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref n_data);
	// Makes every slot below n_data exist before Count is set. A null list gets default elements,
	// and a list with too little capacity grows with defaults only in the new slots, so earlier
	// elements are reused.
	if (_value.data == null) {
		_value.data = new XSMList<pair_int_string>(n_data);
		for (int i= 0; i < n_data; i++) {
			_value.data[i] = xde_pair_int_string.default_value();
		}
	} else if (_value.data.Capacity < n_data) {
		var capa_0 = _value.data.Capacity;
		_value.data.Capacity = n_data;
		for (int i= capa_0; i < n_data; i++) {
			_value.data[i] = xde_pair_int_string.default_value();
	}
}
	_value.data.Count = n_data;
	for (int i1 = 0; i1 < n_data; i1 += 1) {
		// Decodes in place through a reference into the backing Data array.
		d += xde_pair_int_string.deserialize( src: src, _value: ref _value.data.Data[i1], offset: offset + d);
	}
	return d;
}
public void Write(System.IO.Stream dest, vector_pair_int_string value) {
	{
		xsm_headers.WriteArrayHeader(1, dest);
	}
	{
		Registry.Write<XSMList<pair_int_string>>(dest, value.data);
	}
}
/// <summary>
/// value must be non-null, since Registry fills value.data by reference.
/// </summary>
public void Read(System.IO.Stream src, ref vector_pair_int_string value) {
	{
		xsm_headers.ReadArrayHeader(src);
	}
	{
		Registry.Read<XSMList<pair_int_string>>(src, ref value.data);
	}
}
/// <summary>
/// False, so enclosing size computations sum each instance.
/// </summary>
public static bool fixedSize { get { return false; } }
public vector_pair_int_string DefaultValue() {
	return default_value();
}
/// <summary>
/// An empty list rather than null, so the default encodes as two headers and no elements.
/// </summary>
public static vector_pair_int_string default_value(){
	var _value = new vector_pair_int_string(){
		data	 = new XSMList<pair_int_string>()
	};
	return _value;
}
/// <summary>
/// Always exactly three random pairs.
/// </summary>
public static vector_pair_int_string random_value() {
	var _value = new vector_pair_int_string();
	{
		int nmax = 3;
		_value.data = new XSMList<pair_int_string>(nmax);
		for (int i= 0; i < nmax; i+= 1) {
			_value.data.Add(xde_pair_int_string.random_value());
	}
	}
	return _value;
}
} /* xde_vector_pair_int_string */
} /* xde_types */
