/*
 * Encodes vector_pair_int_Displacementd as a one-element msgpack array that wraps an array of
 * pairs, each pair delegated to xde_pair_int_Displacementd. size returns the byte count serialize
 * will write, so a buffer can be allocated first, and deserialize reads that layout back. Write
 * and Read handle the same value over a stream, handing the list to Registry. Byte-array methods
 * return the bytes consumed, so the caller moves its offset by that amount.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using almedor.serialization.msgpack;
using almedor;
namespace xde_types {
public class xde_vector_pair_int_Displacementd : almedor.serialization.msgpack.ISerializer<vector_pair_int_Displacementd> {
public static int size(ref vector_pair_int_Displacementd _value) {
	int dest_offset = 0;
	dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
	// A null list contributes only the outer header.
	if (_value.data != null) {
		{
			dest_offset += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.data.Count);
			if (_value.data.Count > 0) {

				// If pairs have a fixed length, the first is measured and multiplied, e.g. 3 pairs
				// of 12 bytes give 36; otherwise each pair is summed.
				if (xde_pair_int_Displacementd.fixedSize) {
					pair_int_Displacementd _ref = _value.data[0];
					dest_offset += _value.data.Count * xde_pair_int_Displacementd.size(ref _ref);
				} else {
					for (int i = 0; i < _value.data.Count; ++i) {
					pair_int_Displacementd _ref = _value.data[i];
					dest_offset += xde_pair_int_Displacementd.size(ref _ref);
					}
				}
			}
		}
	}
	return dest_offset;
}
public static int serialize(byte[] dest, vector_pair_int_Displacementd value, int offset) {
	int d = 0;
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: 1, offset: offset + d);
	d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader( src: dest, size: value.data.Count, offset: offset + d);
	for (int i0 = 0; i0 < value.data.Count; i0 += 1) {
		d += xde_pair_int_Displacementd.serialize( dest: dest, value:  value.data[i0], offset: offset + d);
	}
	return d;
}
public static int deserialize(byte[] src, ref vector_pair_int_Displacementd _value, int offset) {
	int d = 0;
	int s = 0;
	// Only the header's byte length matters here; its count, read into s, is ignored.
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref s);
	int n_data = 0;
	d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref n_data);
	// Guarantees slots up to n_data exist before Count changes. A null list is created and filled
	// with defaults, and a list with too little capacity grows with defaults only in the added
	// slots, leaving earlier elements for reuse.
	if (_value.data == null) {
		_value.data = new XSMList<pair_int_Displacementd>(n_data);
		for (int i= 0; i < n_data; i++) {
			_value.data[i] = xde_pair_int_Displacementd.default_value();
		}
	} else if (_value.data.Capacity < n_data) {
		var capa_0 = _value.data.Capacity;
		_value.data.Capacity = n_data;
		for (int i= capa_0; i < n_data; i++) {
			_value.data[i] = xde_pair_int_Displacementd.default_value();
	}
}
	_value.data.Count = n_data;
	for (int i1 = 0; i1 < n_data; i1 += 1) {
		// Passes a reference into the backing Data array so each pair is decoded in place at the
		// running offset.
		d += xde_pair_int_Displacementd.deserialize( src: src, _value: ref _value.data.Data[i1], offset: offset + d);
	}
	return d;
}
public void Write(System.IO.Stream dest, vector_pair_int_Displacementd value) {
	{
		xsm_headers.WriteArrayHeader(1, dest);
	}
	{
		Registry.Write<XSMList<pair_int_Displacementd>>(dest, value.data);
	}
}
/// <summary>
/// Requires a non-null value, because Registry writes into value.data by reference.
/// </summary>
public void Read(System.IO.Stream src, ref vector_pair_int_Displacementd value) {
	{
		xsm_headers.ReadArrayHeader(src);
	}
	{
		Registry.Read<XSMList<pair_int_Displacementd>>(src, ref value.data);
	}
}
/// <summary>
/// False, so containers of this type size every instance separately.
/// </summary>
public static bool fixedSize { get { return false; } }
public vector_pair_int_Displacementd DefaultValue() {
	return default_value();
}
/// <summary>
/// Uses an empty list rather than null, so the default encodes as two headers and no elements.
/// </summary>
public static vector_pair_int_Displacementd default_value(){
	var _value = new vector_pair_int_Displacementd(){
		data	 = new XSMList<pair_int_Displacementd>()
	};
	return _value;
}
/// <summary>
/// Always builds exactly three random pairs.
/// </summary>
public static vector_pair_int_Displacementd random_value() {
	var _value = new vector_pair_int_Displacementd();
	{
		int nmax = 3;
		_value.data = new XSMList<pair_int_Displacementd>(nmax);
		for (int i= 0; i < nmax; i+= 1) {
			_value.data.Add(xde_pair_int_Displacementd.random_value());
	}
	}
	return _value;
}
} /* xde_vector_pair_int_Displacementd */
} /* xde_types */
