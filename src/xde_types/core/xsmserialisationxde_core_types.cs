/*
 * Converts a set of simulation message types to and from MessagePack-style bytes, and gives the
 * plain data classes value equality. Each xde_* serializer writes its type as an outer array
 * header carrying the field count, then each field in declaration order. List fields get their own
 * length header followed by their elements. The byte-array path has three matching parts: size
 * predicts the byte count, serialize writes at an offset and returns the bytes used, and
 * deserialize reads back and returns the bytes consumed, reusing existing list storage where it
 * can. The Stream path (Write/Read) hands each field to the Registry, and enums are encoded as
 * plain ints.
 */
using System;
using System.IO;
using System.Linq;

using UnityEngine;

namespace xde_types.core {
/// <summary>
/// Encodes a wire_state_complete as a three-element outer array whose entries are the Vector3d
/// lists positions, ref_positions and velocities, in that order; every method below keeps that
/// order.
/// </summary>
public class xde_wire_state_complete : almedor.serialization.msgpack.ISerializer<xde_types.core.wire_state_complete> {
	/// <summary>
	/// Walks the same headers and elements that serialize writes, so the sum equals the bytes
	/// serialize will produce for the same value. A null list adds neither a header nor elements.
	/// </summary>
	public static int size(ref xde_types.core.wire_state_complete _value) {
		int dataLength = 0;

		//positions len
		dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(3);

		//-- field positions
		if(_value.positions != null) {
			// Counts the length header written in front of this list's elements; the header size
			// depends on the element count.
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.positions.Count);
			if(_value.positions.Count > 0) {
				// When every Vector3d encodes to the same size, one element is measured and
				// multiplied: for example, 10 elements of size S give 10 * S with no loop over the
				// list.
				if(xde_vector3d.fixedSize) {
					var _tmp0 = _value.positions[0];
					dataLength += _value.positions.Count * xde_vector3d.size(ref _tmp0);
				} else {
					// Variable-size elements have to be measured one by one and summed.
					for(int __i0 = 0; __i0 < _value.positions.Count; ++__i0) {
						var _tmp0 = _value.positions[__i0];
						dataLength += xde_vector3d.size(ref _tmp0);
					}
				}
			}
		}

		//-- field ref_positions
		if(_value.ref_positions != null) {
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.ref_positions.Count);
			if(_value.ref_positions.Count > 0) {
				if(xde_vector3d.fixedSize) {
					var _tmp0 = _value.ref_positions[0];
					dataLength += _value.ref_positions.Count * xde_vector3d.size(ref _tmp0);
				} else {
					for(int __i0 = 0; __i0 < _value.ref_positions.Count; ++__i0) {
						var _tmp0 = _value.ref_positions[__i0];
						dataLength += xde_vector3d.size(ref _tmp0);
					}
				}
			}
		}

		//-- field velocities
		if(_value.velocities != null) {
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.velocities.Count);
			if(_value.velocities.Count > 0) {
				if(xde_vector3d.fixedSize) {
					var _tmp0 = _value.velocities[0];
					dataLength += _value.velocities.Count * xde_vector3d.size(ref _tmp0);
				} else {
					for(int __i0 = 0; __i0 < _value.velocities.Count; ++__i0) {
						var _tmp0 = _value.velocities[__i0];
						dataLength += xde_vector3d.size(ref _tmp0);
					}
				}
			}
		}

		return dataLength;
	}
	/// <summary>
	/// Writes into dest starting at offset and returns the number of bytes written. count is the
	/// running total, so each write lands at offset + count, directly after the previous one. Every
	/// list is read through .Count here, so all three lists must be non-null.
	/// </summary>
	public static int serialize(byte[] dest, xde_types.core.wire_state_complete value, int offset) {
		int count = 0;

		//positions len
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset + count);

		//-- field positions
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.positions.Count), offset + count);
		// Each element's serializer returns its own byte count, which moves the write position
		// past it.
		for(int i0 = 0; i0 < value.positions.Count; ++i0) {
			count += xde_vector3d.serialize(dest, value.positions[i0], offset + count);
		}

		//-- field ref_positions
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.ref_positions.Count), offset + count);
		for(int i0 = 0; i0 < value.ref_positions.Count; ++i0) {
			count += xde_vector3d.serialize(dest, value.ref_positions[i0], offset + count);
		}

		//-- field velocities
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.velocities.Count), offset + count);
		for(int i0 = 0; i0 < value.velocities.Count; ++i0) {
			count += xde_vector3d.serialize(dest, value.velocities[i0], offset + count);
		}

		return count;
	}
	/// <summary>
	/// Reads the outer header, then for each list reads its length header, checks that length
	/// against the remaining bytes, makes sure the list has room, sets Count and decodes each
	/// element in place. It returns the bytes consumed so a caller can advance past this value.
	/// Fields are read positionally in the same order serialize wrote them.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.wire_state_complete _value, int offset) {
		int count = 0;
		// cSizeTmp0 is reused for all three lists; each length header read overwrites it before it
		// is used.
		int dataCount = 0, cSizeTmp0 = 0;

		//positions len
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref dataCount); //wire_state_complete

		//-- field positions
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		// Runs before any list is allocated or grown, so a corrupt length is rejected before it
		// can size an allocation.
		checkArrayLength(src, offset + count, cSizeTmp0);
		// A missing list is created with capacity equal to the incoming count, and each slot is
		// filled with the default vector before the element bytes overwrite it.
		if(_value.positions == null) {
			_value.positions = new global::XSMList<global::xde.unity.math.Vector3d>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.positions[i0] = xde_vector3d.default_value();
			}
		} else if(_value.positions.Capacity < cSizeTmp0) {
			int d0 = _value.positions.Capacity;
			_value.positions.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.positions[i0] = xde_vector3d.default_value();
			}
		}
		// Count is set before decoding because the elements are written straight into the backing
		// Data array rather than appended.
		_value.positions.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			// Decodes through a ref to the list's Data slot, so the element is filled in place
			// without an Add call.
			count += xde_vector3d.deserialize(src, ref _value.positions.Data[i0], offset + count);
		}

		//-- field ref_positions
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		checkArrayLength(src, offset + count, cSizeTmp0);
		if(_value.ref_positions == null) {
			_value.ref_positions = new global::XSMList<global::xde.unity.math.Vector3d>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.ref_positions[i0] = xde_vector3d.default_value();
			}
		} else if(_value.ref_positions.Capacity < cSizeTmp0) {
			int d0 = _value.ref_positions.Capacity;
			_value.ref_positions.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.ref_positions[i0] = xde_vector3d.default_value();
			}
		}
		_value.ref_positions.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			count += xde_vector3d.deserialize(src, ref _value.ref_positions.Data[i0], offset + count);
		}

		//-- field velocities
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		checkArrayLength(src, offset + count, cSizeTmp0);
		if(_value.velocities == null) {
			_value.velocities = new global::XSMList<global::xde.unity.math.Vector3d>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.velocities[i0] = xde_vector3d.default_value();
			}
		} else if(_value.velocities.Capacity < cSizeTmp0) {
			int d0 = _value.velocities.Capacity;
			_value.velocities.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.velocities[i0] = xde_vector3d.default_value();
			}
		}
		_value.velocities.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			count += xde_vector3d.deserialize(src, ref _value.velocities.Data[i0], offset + count);
		}
		return count;
	}

	/// <summary>
	/// Always false because the encoded length grows with the list lengths, so containers of this
	/// type must measure each element rather than multiply.
	/// </summary>
	public static bool fixedSize {
		get {
			return false;
		}
	}

	/// <summary>
	/// Uses empty lists rather than nulls, so the result can go straight through serialize, which
	/// reads each list's Count.
	/// </summary>
	public static xde_types.core.wire_state_complete default_value() {
		return new xde_types.core.wire_state_complete() {
			positions = new global::XSMList<global::xde.unity.math.Vector3d>(),
			ref_positions = new global::XSMList<global::xde.unity.math.Vector3d>(),
			velocities = new global::XSMList<global::xde.unity.math.Vector3d>(),
		};
	}

	/// <summary>
	/// Builds a value whose three lists each hold exactly three random vectors (count_tmp0 is fixed
	/// at 3).
	/// </summary>
	public static xde_types.core.wire_state_complete random_value() {
		var _tmp0 = new xde_types.core.wire_state_complete();
		var count_tmp0 = 3;

		//-- field positions
		_tmp0.positions = new global::XSMList<global::xde.unity.math.Vector3d>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.positions.Add(xde_vector3d.random_value());
		}

		//-- field ref_positions
		_tmp0.ref_positions = new global::XSMList<global::xde.unity.math.Vector3d>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.ref_positions.Add(xde_vector3d.random_value());
		}

		//-- field velocities
		_tmp0.velocities = new global::XSMList<global::xde.unity.math.Vector3d>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.velocities.Add(xde_vector3d.random_value());
		}
		return _tmp0;
	}
	/// <summary>
	/// The Stream counterpart of serialize: writes the field-count header, then hands each list to
	/// the Registry in the order Read expects.
	/// </summary>
	public void Write(Stream dest, xde_types.core.wire_state_complete value) {

		//positions len
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3, dest);

		//-- field positions
		global::almedor.serialization.msgpack.Registry.Write(dest, value.positions);

		//-- field ref_positions
		global::almedor.serialization.msgpack.Registry.Write(dest, value.ref_positions);

		//-- field velocities
		global::almedor.serialization.msgpack.Registry.Write(dest, value.velocities);
	}
	/// <summary>
	/// Reads the header, then each list in the same order Write used, assigning through ref so the
	/// Registry can replace or fill each field.
	/// </summary>
	public void Read(Stream src, ref xde_types.core.wire_state_complete value) {

		//positions len
		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src); //wire_state_complete

		//-- field positions
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.positions);

		//-- field ref_positions
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.ref_positions);

		//-- field velocities
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.velocities);
	}

	/// <summary>
	/// Rejects a negative count or one larger than the bytes left after position. For example,
	/// src.Length 100, position 90 and length 20 gives 20 &gt; 10, which throws
	/// InvalidDataException. The test treats each element as taking at least one byte.
	/// </summary>
	private static void checkArrayLength(byte[] src, int position, int length) {
		if(length < 0 || length > src.Length - position) {
			throw new InvalidDataException("array length exceeds the remaining data");
		}
	}

	/// <summary>
	/// Instance form of default_value, needed because the interface cannot call the static method.
	/// </summary>
	public xde_types.core.wire_state_complete DefaultValue() {
		return default_value();
	}
}
/// <summary>
/// Four compression settings, compared field by field by both Equals and ==.
/// </summary>
public class wire_compression {
	public bool enabled;
	public bool send_interpolation_info;
	public float angle_tolerance;
	public int max_skip;
	/// <summary>
	/// Compares through each field's Equals. For float, Equals treats NaN as equal to NaN, so two
	/// instances whose angle_tolerance is NaN are Equals-true. A null argument, or one of another
	/// type, fails the is test and gives false.
	/// </summary>
	public override bool Equals(System.Object o) {
		return (o is wire_compression
			 && enabled.Equals(((wire_compression) o).enabled)
			 && send_interpolation_info.Equals(((wire_compression) o).send_interpolation_info)
			 && angle_tolerance.Equals(((wire_compression) o).angle_tolerance)
			 && max_skip.Equals(((wire_compression) o).max_skip));
	}
	/// <summary>
	/// XORs the hashes of the same four fields that Equals compares, so instances that are
	/// Equals-true get the same hash.
	/// </summary>
	public override int GetHashCode() {
		var hash = 0;
		hash ^= enabled.GetHashCode();
		hash ^= send_interpolation_info.GetHashCode();
		hash ^= angle_tolerance.GetHashCode();
		hash ^= max_skip.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Two nulls are equal, and exactly one null is unequal; only then are the fields read, which
	/// avoids a null dereference. Fields are compared with ==, so a NaN angle_tolerance makes ==
	/// false even where Equals is true.
	/// </summary>
	public static bool operator ==(wire_compression l, wire_compression r) {
		if((object) l == null) {
			return (object) r == null;
		}
		if((object) r == null) {
			return false;
		}

		return true
			 && l.enabled == r.enabled
			 && l.send_interpolation_info == r.send_interpolation_info
			 && l.angle_tolerance == r.angle_tolerance
			 && l.max_skip == r.max_skip
			;
	}

	/// <summary>
	/// Defined as the negation of ==, so it shares its null and NaN behaviour.
	/// </summary>
	public static bool operator !=(wire_compression l, wire_compression r) {
		return !(l == r);
	}
}
/// <summary>
/// Encodes a wire_compression as a four-element array: enabled, send_interpolation_info,
/// angle_tolerance, max_skip.
/// </summary>
public class xde_wire_compression : almedor.serialization.msgpack.ISerializer<xde_types.core.wire_compression> {
	/// <summary>
	/// Adds the outer header for four fields to each field's encoded size, matching what serialize
	/// writes.
	/// </summary>
	public static int size(ref xde_types.core.wire_compression _value) {
		int dataLength = 0;

		//enabled len
		dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(4);

		//-- field enabled
		dataLength += xde_bool.size(ref _value.enabled);

		//-- field send_interpolation_info
		dataLength += xde_bool.size(ref _value.send_interpolation_info);

		//-- field angle_tolerance
		dataLength += xde_float.size(ref _value.angle_tolerance);

		//-- field max_skip
		dataLength += xde_int.size(ref _value.max_skip);

		return dataLength;
	}
	/// <summary>
	/// Writes the fields in declaration order at the running offset and returns the total bytes
	/// written.
	/// </summary>
	public static int serialize(byte[] dest, xde_types.core.wire_compression value, int offset) {
		int count = 0;

		//enabled len
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset + count);

		//-- field enabled
		count += xde_bool.serialize(dest, value.enabled, offset + count);

		//-- field send_interpolation_info
		count += xde_bool.serialize(dest, value.send_interpolation_info, offset + count);

		//-- field angle_tolerance
		count += xde_float.serialize(dest, value.angle_tolerance, offset + count);

		//-- field max_skip
		count += xde_int.serialize(dest, value.max_skip, offset + count);

		return count;
	}
	/// <summary>
	/// Assigns the decoded fields onto the instance passed in, so _value must already be non-null.
	/// dataCount receives the outer count; the fields are then read positionally.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.wire_compression _value, int offset) {
		int count = 0;
		int dataCount = 0;

		//enabled len
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref dataCount); //wire_compression

		//-- field enabled
		count += xde_bool.deserialize(src, ref _value.enabled, offset + count);

		//-- field send_interpolation_info
		count += xde_bool.deserialize(src, ref _value.send_interpolation_info, offset + count);

		//-- field angle_tolerance
		count += xde_float.deserialize(src, ref _value.angle_tolerance, offset + count);

		//-- field max_skip
		count += xde_int.deserialize(src, ref _value.max_skip, offset + count);

		return count;
	}

	/// <summary>
	/// True only when each field's serializer reports a fixed size; a container holding a list of
	/// these can then multiply one element's size by the count.
	/// </summary>
	public static bool fixedSize {
		get {
			if(!xde_bool.fixedSize) { return false; }
			if(!xde_bool.fixedSize) { return false; }
			if(!xde_float.fixedSize) { return false; }
			if(!xde_int.fixedSize) { return false; }

			return true;
		}
	}

	/// <summary>
	/// Builds each field from its own serializer's default.
	/// </summary>
	public static xde_types.core.wire_compression default_value() {
		return new xde_types.core.wire_compression() {
			enabled = xde_bool.default_value(),
			send_interpolation_info = xde_bool.default_value(),
			angle_tolerance = xde_float.default_value(),
			max_skip = xde_int.default_value(),
		};
	}

	/// <summary>
	/// Each field gets an independent random value from its own serializer.
	/// </summary>
	public static xde_types.core.wire_compression random_value() {
		return new xde_types.core.wire_compression() {
			enabled = xde_bool.random_value(),
			send_interpolation_info = xde_bool.random_value(),
			angle_tolerance = xde_float.random_value(),
			max_skip = xde_int.random_value(),
		};
	}
	/// <summary>
	/// Stream path: header for four fields, then each field through the Registry in the same order
	/// as Read.
	/// </summary>
	public void Write(Stream dest, xde_types.core.wire_compression value) {

		//enabled len
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4, dest);

		//-- field enabled
		global::almedor.serialization.msgpack.Registry.Write(dest, value.enabled);

		//-- field send_interpolation_info
		global::almedor.serialization.msgpack.Registry.Write(dest, value.send_interpolation_info);

		//-- field angle_tolerance
		global::almedor.serialization.msgpack.Registry.Write(dest, value.angle_tolerance);

		//-- field max_skip
		global::almedor.serialization.msgpack.Registry.Write(dest, value.max_skip);
	}
	/// <summary>
	/// Reads the header, then fills the four fields by ref in the order Write used.
	/// </summary>
	public void Read(Stream src, ref xde_types.core.wire_compression value) {

		//enabled len
		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src); //wire_compression

		//-- field enabled
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.enabled);

		//-- field send_interpolation_info
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.send_interpolation_info);

		//-- field angle_tolerance
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.angle_tolerance);

		//-- field max_skip
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.max_skip);
	}

	/// <summary>
	/// Instance form of default_value for the interface.
	/// </summary>
	public xde_types.core.wire_compression DefaultValue() {
		return default_value();
	}
}
/// <summary>
/// A compressed flag with a list of float vectors and a list of ints named skipped; the two lists
/// are encoded independently and their lengths are not tied together here.
/// </summary>
public class wire_positions {
	public bool compressed;
	public global::XSMList<global::UnityEngine.Vector3> positions;
	public global::XSMList<int> skipped;
	/// <summary>
	/// Compares the lists element by element with SequenceEqual, which is order-sensitive and
	/// throws ArgumentNullException if either list is null.
	/// </summary>
	public override bool Equals(System.Object o) {
		return (o is wire_positions
			 && compressed.Equals(((wire_positions) o).compressed)
			 && positions.SequenceEqual(((wire_positions) o).positions)
			 && skipped.SequenceEqual(((wire_positions) o).skipped));
	}
	/// <summary>
	/// The list hashes come from the XSMList objects themselves, combined by XOR with the flag's
	/// hash.
	/// </summary>
	public override int GetHashCode() {
		var hash = 0;
		hash ^= compressed.GetHashCode();
		hash ^= positions.GetHashCode();
		hash ^= skipped.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Compares the lists by reference, not by content. Two instances holding separate lists with
	/// identical elements are therefore != under this operator while Equals returns true.
	/// </summary>
	public static bool operator ==(wire_positions l, wire_positions r) {
		if((object) l == null) {
			return (object) r == null;
		}
		if((object) r == null) {
			return false;
		}

		return true
			 && l.compressed == r.compressed
			 && (object) l.positions == (object) r.positions
			 && (object) l.skipped == (object) r.skipped
			;
	}

	public static bool operator !=(wire_positions l, wire_positions r) {
		return !(l == r);
	}
}
/// <summary>
/// Encodes a wire_positions as a three-element array: the flag, then the Vector3 list via
/// xde_vector3f, then the int list.
/// </summary>
public class xde_wire_positions : almedor.serialization.msgpack.ISerializer<xde_types.core.wire_positions> {
	/// <summary>
	/// Counts the outer header and the flag, then each non-null list's header and elements, using
	/// the same traversal as serialize.
	/// </summary>
	public static int size(ref xde_types.core.wire_positions _value) {
		int dataLength = 0;

		//compressed len
		dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(3);

		//-- field compressed
		dataLength += xde_bool.size(ref _value.compressed);

		//-- field positions
		if(_value.positions != null) {
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.positions.Count);
			if(_value.positions.Count > 0) {
				// Same fixed-size shortcut as above: one measured vector multiplied by the count.
				if(xde_vector3f.fixedSize) {
					var _tmp0 = _value.positions[0];
					dataLength += _value.positions.Count * xde_vector3f.size(ref _tmp0);
				} else {
					for(int __i0 = 0; __i0 < _value.positions.Count; ++__i0) {
						var _tmp0 = _value.positions[__i0];
						dataLength += xde_vector3f.size(ref _tmp0);
					}
				}
			}
		}

		//-- field skipped
		if(_value.skipped != null) {
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.skipped.Count);
			if(_value.skipped.Count > 0) {
				// Ints may encode to different sizes, so the multiply shortcut is taken only when
				// xde_int says its size is fixed.
				if(xde_int.fixedSize) {
					var _tmp0 = _value.skipped[0];
					dataLength += _value.skipped.Count * xde_int.size(ref _tmp0);
				} else {
					for(int __i0 = 0; __i0 < _value.skipped.Count; ++__i0) {
						var _tmp0 = _value.skipped[__i0];
						dataLength += xde_int.size(ref _tmp0);
					}
				}
			}
		}

		return dataLength;
	}
	/// <summary>
	/// Writes the flag, then each list's length header and elements, at the running offset; both
	/// lists must be non-null because their Count is read directly.
	/// </summary>
	public static int serialize(byte[] dest, xde_types.core.wire_positions value, int offset) {
		int count = 0;

		//compressed len
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset + count);

		//-- field compressed
		count += xde_bool.serialize(dest, value.compressed, offset + count);

		//-- field positions
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.positions.Count), offset + count);
		for(int i0 = 0; i0 < value.positions.Count; ++i0) {
			count += xde_vector3f.serialize(dest, value.positions[i0], offset + count);
		}

		//-- field skipped
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.skipped.Count), offset + count);
		for(int i0 = 0; i0 < value.skipped.Count; ++i0) {
			count += xde_int.serialize(dest, value.skipped[i0], offset + count);
		}

		return count;
	}
	/// <summary>
	/// Reads the flag first, then rebuilds both lists with the same check, allocate-or-grow and
	/// in-place decode steps used for the Vector3d lists.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.wire_positions _value, int offset) {
		int count = 0;
		int dataCount = 0, cSizeTmp0 = 0;

		//compressed len
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref dataCount); //wire_positions

		//-- field compressed
		count += xde_bool.deserialize(src, ref _value.compressed, offset + count);

		//-- field positions
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		// Must run before the allocation below, so a bad length never sizes a new list.
		checkArrayLength(src, offset + count, cSizeTmp0);
		if(_value.positions == null) {
			_value.positions = new global::XSMList<global::UnityEngine.Vector3>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.positions[i0] = xde_vector3f.default_value();
			}
		} else if(_value.positions.Capacity < cSizeTmp0) {
			int d0 = _value.positions.Capacity;
			_value.positions.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.positions[i0] = xde_vector3f.default_value();
			}
		}
		_value.positions.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			count += xde_vector3f.deserialize(src, ref _value.positions.Data[i0], offset + count);
		}

		//-- field skipped
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		checkArrayLength(src, offset + count, cSizeTmp0);
		// skipped gets the same create, grow and fill handling as positions, with int defaults.
		if(_value.skipped == null) {
			_value.skipped = new global::XSMList<int>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.skipped[i0] = xde_int.default_value();
			}
		} else if(_value.skipped.Capacity < cSizeTmp0) {
			int d0 = _value.skipped.Capacity;
			_value.skipped.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.skipped[i0] = xde_int.default_value();
			}
		}
		// Count is set before the ints are decoded into Data, so the slots they are written into
		// lie within the list's Count.
		_value.skipped.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			count += xde_int.deserialize(src, ref _value.skipped.Data[i0], offset + count);
		}
		return count;
	}

	/// <summary>
	/// Always false because both lists have variable length.
	/// </summary>
	public static bool fixedSize {
		get {
			return false;
		}
	}

	/// <summary>
	/// Empty lists and the default flag, so the value serializes without a null list.
	/// </summary>
	public static xde_types.core.wire_positions default_value() {
		return new xde_types.core.wire_positions() {
			compressed = xde_bool.default_value(),
			positions = new global::XSMList<global::UnityEngine.Vector3>(),
			skipped = new global::XSMList<int>(),
		};
	}

	/// <summary>
	/// Random flag plus exactly three random vectors and three random ints.
	/// </summary>
	public static xde_types.core.wire_positions random_value() {
		var _tmp0 = new xde_types.core.wire_positions();
		_tmp0.compressed = xde_bool.random_value();
		var count_tmp0 = 3;

		//-- field positions
		_tmp0.positions = new global::XSMList<global::UnityEngine.Vector3>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.positions.Add(xde_vector3f.random_value());
		}

		//-- field skipped
		_tmp0.skipped = new global::XSMList<int>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.skipped.Add(xde_int.random_value());
		}
		return _tmp0;
	}
	/// <summary>
	/// Stream path: header for three fields, then the flag and both lists through the Registry.
	/// </summary>
	public void Write(Stream dest, xde_types.core.wire_positions value) {

		//compressed len
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3, dest);

		//-- field compressed
		global::almedor.serialization.msgpack.Registry.Write(dest, value.compressed);

		//-- field positions
		global::almedor.serialization.msgpack.Registry.Write(dest, value.positions);

		//-- field skipped
		global::almedor.serialization.msgpack.Registry.Write(dest, value.skipped);
	}
	/// <summary>
	/// Reads the fields back in the order Write produced them.
	/// </summary>
	public void Read(Stream src, ref xde_types.core.wire_positions value) {

		//compressed len
		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src); //wire_positions

		//-- field compressed
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.compressed);

		//-- field positions
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.positions);

		//-- field skipped
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.skipped);
	}

	/// <summary>
	/// Same bound test as the other serializers: a count larger than the bytes remaining after
	/// position throws.
	/// </summary>
	private static void checkArrayLength(byte[] src, int position, int length) {
		if(length < 0 || length > src.Length - position) {
			throw new InvalidDataException("array length exceeds the remaining data");
		}
	}

	/// <summary>
	/// Instance form of default_value for the interface.
	/// </summary>
	public xde_types.core.wire_positions DefaultValue() {
		return default_value();
	}
}
/// <summary>
/// Holds a single list of double-precision velocity vectors.
/// </summary>
public class wire_velocities {
	public global::XSMList<global::xde.unity.math.Vector3d> velocities;
	/// <summary>
	/// Order-sensitive element comparison; a null list on either side makes SequenceEqual throw
	/// instead of returning false.
	/// </summary>
	public override bool Equals(System.Object o) {
		return (o is wire_velocities
			 && velocities.SequenceEqual(((wire_velocities) o).velocities));
	}
	public override int GetHashCode() {
		var hash = 0;
		hash ^= velocities.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Checks reference identity of the list once both sides are non-null, so equal contents in
	/// separate lists compare unequal here.
	/// </summary>
	public static bool operator ==(wire_velocities l, wire_velocities r) {
		if((object) l == null) {
			return (object) r == null;
		}
		if((object) r == null) {
			return false;
		}

		return true
			 && (object) l.velocities == (object) r.velocities
			;
	}

	public static bool operator !=(wire_velocities l, wire_velocities r) {
		return !(l == r);
	}
}
/// <summary>
/// Encodes a wire_velocities as a one-element outer array containing the velocity list.
/// </summary>
public class xde_wire_velocities : almedor.serialization.msgpack.ISerializer<xde_types.core.wire_velocities> {
	/// <summary>
	/// Header for one field plus the list's header and elements; a null list adds only the outer
	/// header.
	/// </summary>
	public static int size(ref xde_types.core.wire_velocities _value) {
		int dataLength = 0;

		//velocities len
		dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(1);

		//-- field velocities
		if(_value.velocities != null) {
			dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.velocities.Count);
			if(_value.velocities.Count > 0) {
				if(xde_vector3d.fixedSize) {
					var _tmp0 = _value.velocities[0];
					dataLength += _value.velocities.Count * xde_vector3d.size(ref _tmp0);
				} else {
					for(int __i0 = 0; __i0 < _value.velocities.Count; ++__i0) {
						var _tmp0 = _value.velocities[__i0];
						dataLength += xde_vector3d.size(ref _tmp0);
					}
				}
			}
		}

		return dataLength;
	}
	/// <summary>
	/// Writes the outer header with count 1, then the list, and returns the bytes written.
	/// </summary>
	public static int serialize(byte[] dest, xde_types.core.wire_velocities value, int offset) {
		int count = 0;

		//velocities len
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + count);

		//-- field velocities
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, (value.velocities.Count), offset + count);
		for(int i0 = 0; i0 < value.velocities.Count; ++i0) {
			count += xde_vector3d.serialize(dest, value.velocities[i0], offset + count);
		}

		return count;
	}
	/// <summary>
	/// Rebuilds or reuses the velocity list exactly as in the serializers above, returning the
	/// bytes consumed.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.wire_velocities _value, int offset) {
		int count = 0;
		int dataCount = 0, cSizeTmp0 = 0;

		//velocities len
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref dataCount); //wire_velocities

		//-- field velocities
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref cSizeTmp0);
		// Rejects a length the remaining bytes cannot hold, before any allocation.
		checkArrayLength(src, offset + count, cSizeTmp0);
		if(_value.velocities == null) {
			_value.velocities = new global::XSMList<global::xde.unity.math.Vector3d>(cSizeTmp0);
			for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
				_value.velocities[i0] = xde_vector3d.default_value();
			}
		} else if(_value.velocities.Capacity < cSizeTmp0) {
			int d0 = _value.velocities.Capacity;
			_value.velocities.Capacity = cSizeTmp0;
			for(int i0 = d0; i0 < cSizeTmp0; ++i0) {
				_value.velocities[i0] = xde_vector3d.default_value();
			}
		}
		// Setting Count first lets the elements be decoded straight into the backing Data array.
		_value.velocities.Count = cSizeTmp0;
		for(int i0 = 0; i0 < cSizeTmp0; ++i0) {
			count += xde_vector3d.deserialize(src, ref _value.velocities.Data[i0], offset + count);
		}
		return count;
	}

	/// <summary>
	/// Always false since the list length varies.
	/// </summary>
	public static bool fixedSize {
		get {
			return false;
		}
	}

	/// <summary>
	/// Starts from an empty, non-null list.
	/// </summary>
	public static xde_types.core.wire_velocities default_value() {
		return new xde_types.core.wire_velocities() {
			velocities = new global::XSMList<global::xde.unity.math.Vector3d>(),
		};
	}

	/// <summary>
	/// Exactly three random vectors.
	/// </summary>
	public static xde_types.core.wire_velocities random_value() {
		var _tmp0 = new xde_types.core.wire_velocities();
		var count_tmp0 = 3;

		//-- field velocities
		_tmp0.velocities = new global::XSMList<global::xde.unity.math.Vector3d>(count_tmp0);
		for(int __i0 = 0; __i0 < count_tmp0; ++__i0) {
			_tmp0.velocities.Add(xde_vector3d.random_value());
		}
		return _tmp0;
	}
	/// <summary>
	/// Stream path: header for one field, then the list via the Registry.
	/// </summary>
	public void Write(Stream dest, xde_types.core.wire_velocities value) {

		//velocities len
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);

		//-- field velocities
		global::almedor.serialization.msgpack.Registry.Write(dest, value.velocities);
	}
	/// <summary>
	/// Reads the header, then refills the list by ref.
	/// </summary>
	public void Read(Stream src, ref xde_types.core.wire_velocities value) {

		//velocities len
		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src); //wire_velocities

		//-- field velocities
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.velocities);
	}

	/// <summary>
	/// Throws InvalidDataException for a negative count or one larger than the bytes remaining
	/// after position.
	/// </summary>
	private static void checkArrayLength(byte[] src, int position, int length) {
		if(length < 0 || length > src.Length - position) {
			throw new InvalidDataException("array length exceeds the remaining data");
		}
	}

	public xde_types.core.wire_velocities DefaultValue() {
		return default_value();
	}
}
/// <summary>
/// Encodes coupling_mode as its underlying int value, so the wire form is whatever xde_int produces
/// for that number.
/// </summary>
public class xde_coupling_mode : almedor.serialization.msgpack.ISerializer<xde_types.core.coupling_mode> {
	/// <summary>
	/// Casts to int and measures that, so the size matches serialize exactly.
	/// </summary>
	public static int size(ref xde_types.core.coupling_mode value) {
		int enum_val = (int)value;
		return xde_int.size(ref enum_val);
	}
	/// <summary>
	/// Fixed-size exactly when ints are, since nothing else is written.
	/// </summary>
	public static bool fixedSize {
		get {
			return xde_int.fixedSize;
		}
	}
	public static int serialize(byte[] dest, xde_types.core.coupling_mode value, int offset) {
		return xde_int.serialize(dest, (int)value, offset);
	}
	/// <summary>
	/// The int is cast back without a range check; a number with no named member, such as 7, still
	/// becomes a coupling_mode value. The count returned is the int's encoded length.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.coupling_mode value, int offset) {
		int enum_val = 0;
		int counter = xde_int.deserialize(src, ref enum_val, offset);
		value = (xde_types.core.coupling_mode)enum_val;
		return counter;
	}
	/// <summary>
	/// Stream path goes through the Registry's enum writer rather than through xde_int directly.
	/// </summary>
	public void Write(Stream dest, xde_types.core.coupling_mode value) {
		global::almedor.serialization.msgpack.Registry.WriteEnum(dest, value);
	}
	public void Read(Stream src, ref xde_types.core.coupling_mode value) {
		global::almedor.serialization.msgpack.Registry.ReadEnum(src, ref value);
	}

	public xde_types.core.coupling_mode DefaultValue() {
		return default_value();
	}
	/// <summary>
	/// POSITION is the default used when a value is created from nothing.
	/// </summary>
	public static xde_types.core.coupling_mode default_value() {
		return xde_types.core.coupling_mode.POSITION;
	}
	/// <summary>
	/// Always returns VELOCITY, so it differs from the default but is not random.
	/// </summary>
	public static xde_types.core.coupling_mode random_value() {
		return xde_types.core.coupling_mode.VELOCITY;
	}
}
/// <summary>
/// Same int-backed scheme as coupling_mode, applied to mapped_joint_type.
/// </summary>
public class xde_mapped_joint_type : almedor.serialization.msgpack.ISerializer<xde_types.core.mapped_joint_type> {
	public static int size(ref xde_types.core.mapped_joint_type value) {
		int enum_val = (int)value;
		return xde_int.size(ref enum_val);
	}
	public static bool fixedSize {
		get {
			return xde_int.fixedSize;
		}
	}
	public static int serialize(byte[] dest, xde_types.core.mapped_joint_type value, int offset) {
		return xde_int.serialize(dest, (int)value, offset);
	}
	/// <summary>
	/// An unchecked cast, as for coupling_mode: any decoded int is accepted as a mapped_joint_type.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.mapped_joint_type value, int offset) {
		int enum_val = 0;
		int counter = xde_int.deserialize(src, ref enum_val, offset);
		value = (xde_types.core.mapped_joint_type)enum_val;
		return counter;
	}
	public void Write(Stream dest, xde_types.core.mapped_joint_type value) {
		global::almedor.serialization.msgpack.Registry.WriteEnum(dest, value);
	}
	public void Read(Stream src, ref xde_types.core.mapped_joint_type value) {
		global::almedor.serialization.msgpack.Registry.ReadEnum(src, ref value);
	}

	public xde_types.core.mapped_joint_type DefaultValue() {
		return default_value();
	}
	/// <summary>
	/// HINGE is the default value.
	/// </summary>
	public static xde_types.core.mapped_joint_type default_value() {
		return xde_types.core.mapped_joint_type.HINGE;
	}
	/// <summary>
	/// Always PRISMATIC, which differs from the HINGE default.
	/// </summary>
	public static xde_types.core.mapped_joint_type random_value() {
		return xde_types.core.mapped_joint_type.PRISMATIC;
	}
}
/// <summary>
/// Two flag-and-double pairs for a lower and an upper bound; nothing here checks that min_limit is
/// at most max_limit.
/// </summary>
public class limit_data {
	public bool use_min_limit;
	public double min_limit;
	public bool use_max_limit;
	public double max_limit;
	/// <summary>
	/// Uses double.Equals, under which NaN equals NaN, so two limits with NaN bounds are
	/// Equals-true.
	/// </summary>
	public override bool Equals(System.Object o) {
		return (o is limit_data
			 && use_min_limit.Equals(((limit_data) o).use_min_limit)
			 && min_limit.Equals(((limit_data) o).min_limit)
			 && use_max_limit.Equals(((limit_data) o).use_max_limit)
			 && max_limit.Equals(((limit_data) o).max_limit));
	}
	/// <summary>
	/// XOR of the four field hashes, covering the same fields as Equals.
	/// </summary>
	public override int GetHashCode() {
		var hash = 0;
		hash ^= use_min_limit.GetHashCode();
		hash ^= min_limit.GetHashCode();
		hash ^= use_max_limit.GetHashCode();
		hash ^= max_limit.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Handles nulls first, then compares with ==, under which a NaN bound never equals itself.
	/// </summary>
	public static bool operator ==(limit_data l, limit_data r) {
		if((object) l == null) {
			return (object) r == null;
		}
		if((object) r == null) {
			return false;
		}

		return true
			 && l.use_min_limit == r.use_min_limit
			 && l.min_limit == r.min_limit
			 && l.use_max_limit == r.use_max_limit
			 && l.max_limit == r.max_limit
			;
	}

	public static bool operator !=(limit_data l, limit_data r) {
		return !(l == r);
	}
}
/// <summary>
/// Encodes limit_data as a four-element array: use_min_limit, min_limit, use_max_limit, max_limit.
/// </summary>
public class xde_limit_data : almedor.serialization.msgpack.ISerializer<xde_types.core.limit_data> {
	/// <summary>
	/// Convenience overload for callers holding a plain reference; it forwards through a local copy
	/// of that reference.
	/// </summary>
	public static int size(xde_types.core.limit_data v) { return size(ref v); }
	/// <summary>
	/// Outer header for four fields plus the two bools and two doubles as each serializer measures
	/// them.
	/// </summary>
	public static int size(ref xde_types.core.limit_data _value) {
		int dataLength = 0;

		//use_min_limit len
		dataLength += almedor.serialization.msgpack.xsm_headers.headerSize3(4);

		//-- field use_min_limit
		dataLength += xde_bool.size(ref _value.use_min_limit);

		//-- field min_limit
		dataLength += xde_double.size(ref _value.min_limit);

		//-- field use_max_limit
		dataLength += xde_bool.size(ref _value.use_max_limit);

		//-- field max_limit
		dataLength += xde_double.size(ref _value.max_limit);

		return dataLength;
	}
	/// <summary>
	/// Writes the fields in declaration order and returns the bytes written.
	/// </summary>
	public static int serialize(byte[] dest, xde_types.core.limit_data value, int offset) {
		int count = 0;

		//use_min_limit len
		count += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset + count);

		//-- field use_min_limit
		count += xde_bool.serialize(dest, value.use_min_limit, offset + count);

		//-- field min_limit
		count += xde_double.serialize(dest, value.min_limit, offset + count);

		//-- field use_max_limit
		count += xde_bool.serialize(dest, value.use_max_limit, offset + count);

		//-- field max_limit
		count += xde_double.serialize(dest, value.max_limit, offset + count);

		return count;
	}
	/// <summary>
	/// Decodes onto the existing instance, which must be non-null, returning the bytes consumed.
	/// </summary>
	public static int deserialize(byte[] src, ref xde_types.core.limit_data _value, int offset) {
		int count = 0;
		int dataCount = 0;

		//use_min_limit len
		count += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + count, ref dataCount); //limit_data

		//-- field use_min_limit
		count += xde_bool.deserialize(src, ref _value.use_min_limit, offset + count);

		//-- field min_limit
		count += xde_double.deserialize(src, ref _value.min_limit, offset + count);

		//-- field use_max_limit
		count += xde_bool.deserialize(src, ref _value.use_max_limit, offset + count);

		//-- field max_limit
		count += xde_double.deserialize(src, ref _value.max_limit, offset + count);

		return count;
	}

	/// <summary>
	/// True only when every field serializer is fixed-size, which allows a list of limits to be
	/// sized by multiplication.
	/// </summary>
	public static bool fixedSize {
		get {
			if(!xde_bool.fixedSize) { return false; }
			if(!xde_double.fixedSize) { return false; }
			if(!xde_bool.fixedSize) { return false; }
			if(!xde_double.fixedSize) { return false; }

			return true;
		}
	}

	public static xde_types.core.limit_data default_value() {
		return new xde_types.core.limit_data() {
			use_min_limit = xde_bool.default_value(),
			min_limit = xde_double.default_value(),
			use_max_limit = xde_bool.default_value(),
			max_limit = xde_double.default_value(),
		};
	}

	/// <summary>
	/// Each flag and bound is drawn independently, so a random min can exceed a random max.
	/// </summary>
	public static xde_types.core.limit_data random_value() {
		return new xde_types.core.limit_data() {
			use_min_limit = xde_bool.random_value(),
			min_limit = xde_double.random_value(),
			use_max_limit = xde_bool.random_value(),
			max_limit = xde_double.random_value(),
		};
	}
	/// <summary>
	/// Stream path: header for four fields, then each field in declaration order.
	/// </summary>
	public void Write(Stream dest, xde_types.core.limit_data value) {

		//use_min_limit len
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4, dest);

		//-- field use_min_limit
		global::almedor.serialization.msgpack.Registry.Write(dest, value.use_min_limit);

		//-- field min_limit
		global::almedor.serialization.msgpack.Registry.Write(dest, value.min_limit);

		//-- field use_max_limit
		global::almedor.serialization.msgpack.Registry.Write(dest, value.use_max_limit);

		//-- field max_limit
		global::almedor.serialization.msgpack.Registry.Write(dest, value.max_limit);
	}
	/// <summary>
	/// Reads the four fields back in the order Write wrote them.
	/// </summary>
	public void Read(Stream src, ref xde_types.core.limit_data value) {

		//use_min_limit len
		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src); //limit_data

		//-- field use_min_limit
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.use_min_limit);

		//-- field min_limit
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.min_limit);

		//-- field use_max_limit
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.use_max_limit);

		//-- field max_limit
		global::almedor.serialization.msgpack.Registry.Read(src, ref value.max_limit);
	}

	public xde_types.core.limit_data DefaultValue() {
		return default_value();
	}
}
/// <summary>
/// Two parallel lists of doubles; their lengths are not tied to each other here.
/// </summary>
public class joint_state {
	public global::XSMList<double> positions;
	public global::XSMList<double> velocities;
	/// <summary>
	/// Element-wise and order-sensitive through SequenceEqual, which throws if either compared list
	/// is null.
	/// </summary>
	public override bool Equals(System.Object o) {
		return (o is joint_state
			 && positions.SequenceEqual(((joint_state) o).positions)
			 && velocities.SequenceEqual(((joint_state) o).velocities));
	}
	/// <summary>
	/// Combines the two list objects' own hashes by XOR.
	/// </summary>
	public override int GetHashCode() {
		var hash = 0;
		hash ^= positions.GetHashCode();
		hash ^= velocities.GetHashCode();
		return hash;
	}

	/// <summary>
	/// Compares both lists by reference once the null cases are settled, so this can disagree with
	/// Equals for separate lists with the same contents.
	/// </summary>
	public static bool operator ==(joint_state l, joint_state r) {
		if((object) l == null) {
			return (object) r == null;
		}
		if((object) r == null) {
			return false;
		}

		return true
			 && (object) l.positions == (object) r.positions
			 && (object) l.velocities == (object) r.velocities
			;
	}

	public static bool operator !=(joint_state l, joint_state r) {
		return !(l == r);
	}
}
}
