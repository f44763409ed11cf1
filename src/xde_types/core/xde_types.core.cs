/*
 * Defines beam-related record types with value equality, each paired with an xde_ serializer class
 * that turns the record into bytes and back. Each record is encoded as an array header holding its
 * field count, followed by the fields in declaration order. Each list is encoded as its own array
 * header holding the element count, followed by the elements. Each serializer offers a size pass
 * that mirrors the byte-array serialize step by step, so a caller can size a buffer, serialize
 * into it at an offset and later deserialize from the same offset. Deserialize reuses any lists
 * the target already holds, and stream Write/Read pass each field to the serializer registered for
 * its type.
 */
using System;
using System.IO;
using System.Linq;
using xde.unity.math;
using almedor.serialization.msgpack;


namespace xde_types.core
{
	/// <summary>
	/// Serializer for beam_state_complete, writing three lists in a fixed order: positions,
	/// ref_positions, then velocities.
	/// </summary>
	public class xde_beam_state_complete : ISerializer<beam_state_complete>
	{
		/// <summary>
		/// Adds up the bytes serialize would emit: one outer header, then for each list its count
		/// header plus its elements.
		/// </summary>
		public static Int32 size(ref beam_state_complete _value)
		{
			int size = 0;
			// The outer header carries the field count 3, which matches the three list fields that
			// serialize writes.
			size += xsm_headers.headerSize3(3);
			// A null list adds no bytes here, not even a count header.
			if (_value.positions != null)
			{
				size += xsm_headers.headerSize3(_value.positions.Count);
				if (_value.positions.Count > 0)
				{
				 	// When every displacement encodes to the same length, one element's size times
				 	// the count is enough. For example, 3 positions of 20 bytes each add 60 bytes
				 	// without a per-element loop.
				 	if (xde_displacementd.fixedSize)
					{
						var first = _value.positions[0];
						size += _value.positions.Count * xde_displacementd.size(ref first);
					}
					else
					{
						// For variable-size elements, each entry is measured on its own.
						for (int i = 0 ; i < _value.positions.Count ; ++i)
						{
							var v = _value.positions[i];
							size += xde_displacementd.size(ref v);
						}
					}
				}
			}
			if (_value.ref_positions != null)
			{
				size += xsm_headers.headerSize3(_value.ref_positions.Count);
				if (_value.ref_positions.Count > 0)
				{
				 	if (xde_displacementd.fixedSize)
					{
						var first = _value.ref_positions[0];
						size += _value.ref_positions.Count * xde_displacementd.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.ref_positions.Count ; ++i)
						{
							var v = _value.ref_positions[i];
							size += xde_displacementd.size(ref v);
						}
					}
				}
			}
			if (_value.velocities != null)
			{
				size += xsm_headers.headerSize3(_value.velocities.Count);
				if (_value.velocities.Count > 0)
				{
				 	// Velocities use the twist serializer, which has its own fixedSize answer, so
				 	// this branch is chosen separately from the displacement lists.
				 	if (xde_twistd.fixedSize)
					{
						var first = _value.velocities[0];
						size += _value.velocities.Count * xde_twistd.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.velocities.Count ; ++i)
						{
							var v = _value.velocities[i];
							size += xde_twistd.size(ref v);
						}
					}
				}
			}
			return size;
		}

		/// <summary>
		/// Writes into dest starting at offset and returns the number of bytes written. dest must
		/// already have room for at least size(value) bytes past offset, and each list must be
		/// non-null because its Count is read.
		/// </summary>
		public static Int32 serialize(byte[] dest, beam_state_complete value, Int32 offset)
		{
			int size = 0;
			// Each write goes at offset+size, so the running total doubles as the write cursor for
			// the next piece.
			size += xsm_headers.serializeArrayHeader(dest, 3, offset+size);
			// The element count is written before the elements so that deserialize knows how many
			// to read back.
			size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset+size);
			for (int i = 0 ; i < value.positions.Count ; ++i)
			{
				size += xde_displacementd.serialize(dest, value.positions[i], offset+size);
			}
			size += xsm_headers.serializeArrayHeader(dest, value.ref_positions.Count, offset+size);
			for (int i = 0 ; i < value.ref_positions.Count ; ++i)
			{
				size += xde_displacementd.serialize(dest, value.ref_positions[i], offset+size);
			}
			size += xsm_headers.serializeArrayHeader(dest, value.velocities.Count, offset+size);
			for (int i = 0 ; i < value.velocities.Count ; ++i)
			{
				size += xde_twistd.serialize(dest, value.velocities[i], offset+size);
			}
			return size;
		}

		/// <summary>
		/// Reads the layout written by serialize back into _value, starting at offset, and returns
		/// the bytes consumed. Existing lists are reused and resized rather than replaced.
		/// </summary>
		public static Int32 deserialize(byte[] src, ref beam_state_complete _value, Int32 offset)
		{
			int size = 0;
			int L = 0;
			// The outer header is read into L only to move past it. The three lists are then read
			// in fixed order whatever count L holds.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);

			int len = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			// Rejects a negative count or one larger than the bytes left. For example, with 20
			// bytes in src and offset+size at 15, a count of 6 exceeds the 5 remaining bytes and
			// throws before any allocation.
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			// When the target has no list yet, a new one is created with room for len entries and
			// each slot is given a default displacement.
			if (_value.positions == null)
			{
				_value.positions = new XSMList<xde.unity.math.Displacementd>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.positions[i] = xde_displacementd.default_value();
				}
			}
			else if (_value.positions.Capacity < len)
			{
				// When the existing list is too small, its capacity is raised to len and only the
				// slots from the old capacity upward get defaults. For example, capacity 4 and len
				// 6 give defaults to slots 4 and 5.
				var old = _value.positions.Capacity;
				_value.positions.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.positions[i] = xde_displacementd.default_value();
				}
			}
			// Count is set only after the slots are prepared, so a shorter incoming list shrinks
			// the visible count without freeing storage.
			_value.positions.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				// Each element is decoded in place through a ref into the backing Data array,
				// overwriting whatever that slot held before.
				size += xde_displacementd.deserialize(src, ref _value.positions.Data[i], offset+size);
			}
			// len is reused for the second list. The same bounds check and resize steps follow for
			// ref_positions.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.ref_positions == null)
			{
				_value.ref_positions = new XSMList<xde.unity.math.Displacementd>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.ref_positions[i] = xde_displacementd.default_value();
				}
			}
			else if (_value.ref_positions.Capacity < len)
			{
				var old = _value.ref_positions.Capacity;
				_value.ref_positions.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.ref_positions[i] = xde_displacementd.default_value();
				}
			}
			_value.ref_positions.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				size += xde_displacementd.deserialize(src, ref _value.ref_positions.Data[i], offset+size);
			}
			// The velocities list goes through the same check and reuse path, but with twist
			// defaults and the twist decoder.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.velocities == null)
			{
				_value.velocities = new XSMList<xde.unity.math.Twist>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.velocities[i] = xde_twistd.default_value();
				}
			}
			else if (_value.velocities.Capacity < len)
			{
				var old = _value.velocities.Capacity;
				_value.velocities.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.velocities[i] = xde_twistd.default_value();
				}
			}
			_value.velocities.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				size += xde_twistd.deserialize(src, ref _value.velocities.Data[i], offset+size);
			}
			// The total consumed lets a caller advance its own offset to the next value in the
			// buffer.
			return size;
		}

		/// <summary>
		/// Always false, because the encoded length depends on how many entries each list holds.
		/// </summary>
		public static bool fixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Lists start empty rather than null, so serialize can read their Count without extra
		/// checks.
		/// </summary>
		public static beam_state_complete default_value()
		{
			var result = new beam_state_complete();
			result.positions = new XSMList<xde.unity.math.Displacementd>();
			result.ref_positions = new XSMList<xde.unity.math.Displacementd>();
			result.velocities = new XSMList<xde.unity.math.Twist>();
			return result;
		}

		/// <summary>
		/// Builds a value with exactly three random entries in each list. The lists are filled with
		/// Add, unlike deserialize, which sets Count directly.
		/// </summary>
		public static beam_state_complete random_value()
		{
			beam_state_complete result = new beam_state_complete();
			int len = 3;
			result.positions = new XSMList<xde.unity.math.Displacementd>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.positions.Add(xde_displacementd.random_value());
			}
			result.ref_positions = new XSMList<xde.unity.math.Displacementd>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.ref_positions.Add(xde_displacementd.random_value());
			}
			result.velocities = new XSMList<xde.unity.math.Twist>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.velocities.Add(xde_twistd.random_value());
			}
			return result;
		}

		/// <summary>
		/// Stream form of serialize: writes the header for three fields, then hands each list to
		/// the serializer registered for its list type.
		/// </summary>
		public void Write(Stream dest, beam_state_complete value)
		{
			xsm_headers.WriteArrayHeader(3, dest);
			Registry.Write<XSMList<xde.unity.math.Displacementd>>(dest, value.positions);
			Registry.Write<XSMList<xde.unity.math.Displacementd>>(dest, value.ref_positions);
			Registry.Write<XSMList<xde.unity.math.Twist>>(dest, value.velocities);
		}

		/// <summary>
		/// The header value is not inspected. The three lists are read back in the same order Write
		/// produced them.
		/// </summary>
		public void Read(Stream src, ref beam_state_complete value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<XSMList<xde.unity.math.Displacementd>>(src, ref value.positions);
			Registry.Read<XSMList<xde.unity.math.Displacementd>>(src, ref value.ref_positions);
			Registry.Read<XSMList<xde.unity.math.Twist>>(src, ref value.velocities);
		}

		/// <summary>
		/// Instance wrapper around default_value for callers that hold this type through
		/// ISerializer.
		/// </summary>
		public beam_state_complete DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Holds the list of materials that make up a beam.
	/// </summary>
	public class beam_composition
	{
		public XSMList<beam_material > materials;

		/// <summary>
		/// Two compositions are equal when their material lists hold equal elements in the same
		/// order.
		/// </summary>
		public override bool Equals(object other)
		{
			return (other is beam_composition)
				&& (this.materials.SequenceEqual(((beam_composition)other).materials))
				;
		}

		/// <summary>
		/// XORs 0 with the list object's own hash code rather than with a hash of its elements.
		/// </summary>
		public override Int32 GetHashCode()
		{
			return
				(0)^(this.materials.GetHashCode())
				;
		}


		/// <summary>
		/// Handles null on both sides first: two nulls are equal, and exactly one null is unequal.
		/// Only then are the materials fields compared with ==.
		/// </summary>
		public static bool operator ==(beam_composition l, beam_composition r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
		           ((l.materials == r.materials))
				;
		}

		/// <summary>
		/// Delegates to == with the operands swapped. The null handling in == makes the result the
		/// same either way.
		/// </summary>
		public static bool operator !=(beam_composition l, beam_composition r)
		{
			return !(r == l);
		}
	}

	/// <summary>
	/// Serializer for beam_composition, a one-field record holding a single list of beam materials.
	/// </summary>
	public class xde_beam_composition : ISerializer<beam_composition>
	{
		public static Int32 size(ref beam_composition _value)
		{
			int size = 0;
			// The outer header counts a single field.
			size += xsm_headers.headerSize3(1);
			if (_value.materials != null)
			{
				size += xsm_headers.headerSize3(_value.materials.Count);
				if (_value.materials.Count > 0)
				{
				 	// The per-element size is measured once and multiplied by the count only when
				 	// the material serializer reports a fixed size.
				 	if (xde_beam_material.fixedSize)
					{
						var first = _value.materials[0];
						size += _value.materials.Count * xde_beam_material.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.materials.Count ; ++i)
						{
							var v = _value.materials[i];
							size += xde_beam_material.size(ref v);
						}
					}
				}
			}
			return size;
		}

		public static Int32 serialize(byte[] dest, beam_composition value, Int32 offset)
		{
			int size = 0;
			size += xsm_headers.serializeArrayHeader(dest, 1, offset+size);
			size += xsm_headers.serializeArrayHeader(dest, value.materials.Count, offset+size);
			for (int i = 0 ; i < value.materials.Count ; ++i)
			{
				size += xde_beam_material.serialize(dest, value.materials[i], offset+size);
			}
			return size;
		}

		/// <summary>
		/// Follows the same header, bounds check and list-reuse sequence as the other list
		/// deserializers, here for materials.
		/// </summary>
		public static Int32 deserialize(byte[] src, ref beam_composition _value, Int32 offset)
		{
			int size = 0;
			int L = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);

			int len = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			// A count larger than the remaining input throws InvalidDataException before the list
			// is created or grown.
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.materials == null)
			{
				_value.materials = new XSMList<beam_material>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.materials[i] = xde_beam_material.default_value();
				}
			}
			else if (_value.materials.Capacity < len)
			{
				var old = _value.materials.Capacity;
				_value.materials.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.materials[i] = xde_beam_material.default_value();
				}
			}
			_value.materials.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				// Materials are decoded in place into the list's backing array, one after another,
				// advancing the cursor by each element's length.
				size += xde_beam_material.deserialize(src, ref _value.materials.Data[i], offset+size);
			}
			return size;
		}

		public static bool fixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Starts with an empty, non-null materials list.
		/// </summary>
		public static beam_composition default_value()
		{
			var result = new beam_composition();
			result.materials = new XSMList<beam_material>();
			return result;
		}

		public static beam_composition random_value()
		{
			beam_composition result = new beam_composition();
			int len = 3;
			result.materials = new XSMList<beam_material>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.materials.Add(xde_beam_material.random_value());
			}
			return result;
		}

		public void Write(Stream dest, beam_composition value)
		{
			xsm_headers.WriteArrayHeader(1, dest);
			Registry.Write<XSMList<beam_material>>(dest, value.materials);
		}

		public void Read(Stream src, ref beam_composition value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<XSMList<beam_material>>(src, ref value.materials);
		}

		public beam_composition DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Settings record: two flags, a float tolerance and an integer limit.
	/// </summary>
	public class beam_compression
	{
		public System.Boolean enabled;
		public System.Boolean send_interpolation_info;
		public System.Single angle_tolerance;
		public System.Int32 max_skip;

		/// <summary>
		/// Equals uses Single.Equals for angle_tolerance, so two NaN tolerances count as equal
		/// here. The == operator uses float comparison, where NaN never equals NaN.
		/// </summary>
		public override bool Equals(object other)
		{
			return (other is beam_compression)
				&& (this.enabled.Equals(((beam_compression)other).enabled))
				&& (this.send_interpolation_info.Equals(((beam_compression)other).send_interpolation_info))
				&& (this.angle_tolerance.Equals(((beam_compression)other).angle_tolerance))
				&& (this.max_skip.Equals(((beam_compression)other).max_skip))
				;
		}

		/// <summary>
		/// Combines the four field hashes with XOR. Because bool hashes are 1 or 0, two records
		/// that differ only by swapping enabled and send_interpolation_info hash alike.
		/// </summary>
		public override Int32 GetHashCode()
		{
			return
				(0)^
				(this.enabled.GetHashCode())^
				(this.send_interpolation_info.GetHashCode())^
				(this.angle_tolerance.GetHashCode())^
				(this.max_skip.GetHashCode())
				;
		}


		public static bool operator ==(beam_compression l, beam_compression r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
				(true) &&
		           ((l.enabled == r.enabled))
				&& ((l.send_interpolation_info == r.send_interpolation_info))
				&& ((l.angle_tolerance == r.angle_tolerance))
				&& ((l.max_skip == r.max_skip))
				;
		}

		public static bool operator !=(beam_compression l, beam_compression r)
		{
			return !(r == l);
		}
	}

	/// <summary>
	/// Serializer for beam_compression. Every field is a scalar, so its size is a plain sum of the
	/// header and four field sizes.
	/// </summary>
	public class xde_beam_compression : ISerializer<beam_compression>
	{
		/// <summary>
		/// Header for 4 fields plus the size of each field at its current value, since scalar
		/// encoders may size by value.
		/// </summary>
		public static Int32 size(ref beam_compression _value)
		{
			return
				0
				+ xsm_headers.headerSize3(4)
				+ xde_bool.size( ref _value.enabled )
				+ xde_bool.size( ref _value.send_interpolation_info )
				+ xde_float.size( ref _value.angle_tolerance )
				+ xde_int.size( ref _value.max_skip )
				;
		}

		public static Int32 serialize(byte[] dest, beam_compression value, Int32 offset)
		{
			int size = 0;
			// Field order on the wire is enabled, send_interpolation_info, angle_tolerance,
			// max_skip. Deserialize and Read rely on this same order.
			size += xsm_headers.serializeArrayHeader(dest, 4, offset+size);
		    size += xde_bool.serialize(dest, value.enabled, offset+size);
		    size += xde_bool.serialize(dest, value.send_interpolation_info, offset+size);
		    size += xde_float.serialize(dest, value.angle_tolerance, offset+size);
		    size += xde_int.serialize(dest, value.max_skip, offset+size);
			return size;
		}

		public static Int32 deserialize(byte[] src, ref beam_compression _value, Int32 offset)
		{
			int size = 0;
			int  L = 0;
			// The header is read into L only to skip it. The four fields are then decoded in
			// declaration order.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);
		    size += xde_bool.deserialize(src, ref _value.enabled, offset+size);
		    size += xde_bool.deserialize(src, ref _value.send_interpolation_info, offset+size);
		    size += xde_float.deserialize(src, ref _value.angle_tolerance, offset+size);
		    size += xde_int.deserialize(src, ref _value.max_skip, offset+size);
			return size;
		}

		/// <summary>
		/// Reports a fixed size only when each field's serializer does. The bool check is made once
		/// for each of the two bool fields.
		/// </summary>
		public static bool fixedSize
		{
			get
			{
				if (!xde_bool.fixedSize) return false;
				if (!xde_bool.fixedSize) return false;
				if (!xde_float.fixedSize) return false;
				if (!xde_int.fixedSize) return false;
				return true;
			}
		}

		/// <summary>
		/// Each field takes the default from its scalar serializer.
		/// </summary>
		public static beam_compression default_value()
		{
			var result = new beam_compression();
			result.enabled = xde_bool.default_value();
			result.send_interpolation_info = xde_bool.default_value();
			result.angle_tolerance = xde_float.default_value();
			result.max_skip = xde_int.default_value();
			return result;
		}

		public static beam_compression random_value()
		{
			beam_compression result = new beam_compression();
			result.enabled = xde_bool.random_value();
			result.send_interpolation_info = xde_bool.random_value();
			result.angle_tolerance = xde_float.random_value();
			result.max_skip = xde_int.random_value();
			return result;
		}

		/// <summary>
		/// Writes the 4-field header, then each scalar through the Registry entry for its CLR type.
		/// </summary>
		public void Write(Stream dest, beam_compression value)
		{
			xsm_headers.WriteArrayHeader(4, dest);
			Registry.Write<System.Boolean>(dest, value.enabled);
			Registry.Write<System.Boolean>(dest, value.send_interpolation_info);
			Registry.Write<System.Single>(dest, value.angle_tolerance);
			Registry.Write<System.Int32>(dest, value.max_skip);
		}

		public void Read(Stream src, ref beam_compression value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<System.Boolean>(src, ref value.enabled);
			Registry.Read<System.Boolean>(src, ref value.send_interpolation_info);
			Registry.Read<System.Single>(src, ref value.angle_tolerance);
			Registry.Read<System.Int32>(src, ref value.max_skip);
		}

		public beam_compression DefaultValue()
		{
			return default_value();
		}
	}
	
	/// <summary>
	/// Record holding a compressed flag, a list of normalized displacements and a list of integers
	/// named skipped.
	/// </summary>
	public class beam_positions
	{
		public System.Boolean compressed;
		public XSMList<NormalizedDisplacement > positions;
		public XSMList<System.Int32 > skipped;

		public override bool Equals(object other)
		{
			// The lists are compared element by element in order. The flag is compared by value.
			return (other is beam_positions)
				&& (this.compressed.Equals(((beam_positions)other).compressed))
				&& (this.positions.SequenceEqual(((beam_positions)other).positions))
				&& (this.skipped.SequenceEqual(((beam_positions)other).skipped))
				;
		}

		public override Int32 GetHashCode()
		{
			return
				(0)^
				(this.compressed.GetHashCode())^
				(this.positions.GetHashCode())^
				(this.skipped.GetHashCode())
				;
		}


		public static bool operator ==(beam_positions l, beam_positions r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
				(true) &&
		           ((l.compressed == r.compressed))
				&& ((l.positions == r.positions))
				&& ((l.skipped == r.skipped))
				;
		}

		public static bool operator !=(beam_positions l, beam_positions r)
		{
			return !(r == l);
		}
	}

	/// <summary>
	/// Serializer for beam_positions. The bool is encoded first, then the two lists, each with its
	/// own count header.
	/// </summary>
	public class xde_beam_positions : ISerializer<beam_positions>
	{
		public static Int32 size(ref beam_positions _value)
		{
			int size = 0;
			size += xsm_headers.headerSize3(3);
			// The flag's size is always counted. Each list is counted only when it is non-null.
			size += xde_bool.size( ref _value.compressed );
			if (_value.positions != null)
			{
				size += xsm_headers.headerSize3(_value.positions.Count);
				if (_value.positions.Count > 0)
				{
				 	// The shortcut applies only when every normalized displacement encodes to the
				 	// same length.
				 	if (xde_normalized_displacementf.fixedSize)
					{
						var first = _value.positions[0];
						size += _value.positions.Count * xde_normalized_displacementf.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.positions.Count ; ++i)
						{
							var v = _value.positions[i];
							size += xde_normalized_displacementf.size(ref v);
						}
					}
				}
			}
			if (_value.skipped != null)
			{
				size += xsm_headers.headerSize3(_value.skipped.Count);
				if (_value.skipped.Count > 0)
				{
				 	// When ints are fixed-size, the skipped list costs count times one int's size.
				 	// For example, 3 entries at 5 bytes each add 15 bytes.
				 	if (xde_int.fixedSize)
					{
						var first = _value.skipped[0];
						size += _value.skipped.Count * xde_int.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.skipped.Count ; ++i)
						{
							var v = _value.skipped[i];
							size += xde_int.size(ref v);
						}
					}
				}
			}
			return size;
		}

		public static Int32 serialize(byte[] dest, beam_positions value, Int32 offset)
		{
			int size = 0;
			size += xsm_headers.serializeArrayHeader(dest, 3, offset+size);
		    size += xde_bool.serialize(dest, value.compressed, offset+size);
			size += xsm_headers.serializeArrayHeader(dest, value.positions.Count, offset+size);
			for (int i = 0 ; i < value.positions.Count ; ++i)
			{
				size += xde_normalized_displacementf.serialize(dest, value.positions[i], offset+size);
			}
			size += xsm_headers.serializeArrayHeader(dest, value.skipped.Count, offset+size);
			for (int i = 0 ; i < value.skipped.Count ; ++i)
			{
				size += xde_int.serialize(dest, value.skipped[i], offset+size);
			}
			return size;
		}

		public static Int32 deserialize(byte[] src, ref beam_positions _value, Int32 offset)
		{
			int size = 0;
			int L = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);
		    // The flag must be decoded before the first list header, because serialize wrote it in
		    // that position.
		    size += xde_bool.deserialize(src, ref _value.compressed, offset+size);
			int len = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			// A corrupt count is rejected before positions is allocated or grown.
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.positions == null)
			{
				_value.positions = new XSMList<NormalizedDisplacement>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.positions[i] = xde_normalized_displacementf.default_value();
				}
			}
			else if (_value.positions.Capacity < len)
			{
				var old = _value.positions.Capacity;
				_value.positions.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.positions[i] = xde_normalized_displacementf.default_value();
				}
			}
			_value.positions.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				size += xde_normalized_displacementf.deserialize(src, ref _value.positions.Data[i], offset+size);
			}
			// The second count header is read into the same len variable. It is then checked
			// against the bytes still left after the positions were decoded.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.skipped == null)
			{
				// A new skipped list gets len slots, each set to the int default, before Count is
				// fixed.
				_value.skipped = new XSMList<System.Int32>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.skipped[i] = xde_int.default_value();
				}
			}
			else if (_value.skipped.Capacity < len)
			{
				var old = _value.skipped.Capacity;
				_value.skipped.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.skipped[i] = xde_int.default_value();
				}
			}
			_value.skipped.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				// Each int is decoded straight into the list's backing array.
				size += xde_int.deserialize(src, ref _value.skipped.Data[i], offset+size);
			}
			return size;
		}

		public static bool fixedSize
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Starts with the default flag and two empty lists.
		/// </summary>
		public static beam_positions default_value()
		{
			var result = new beam_positions();
			result.compressed = xde_bool.default_value();
			result.positions = new XSMList<NormalizedDisplacement>();
			result.skipped = new XSMList<System.Int32>();
			return result;
		}

		/// <summary>
		/// The random flag is drawn first, then three random entries for each list.
		/// </summary>
		public static beam_positions random_value()
		{
			beam_positions result = new beam_positions();
			result.compressed = xde_bool.random_value();
			int len = 3;
			result.positions = new XSMList<NormalizedDisplacement>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.positions.Add(xde_normalized_displacementf.random_value());
			}
			result.skipped = new XSMList<System.Int32>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.skipped.Add(xde_int.random_value());
			}
			return result;
		}

		/// <summary>
		/// Stream order matches the byte form: flag, positions, skipped.
		/// </summary>
		public void Write(Stream dest, beam_positions value)
		{
			xsm_headers.WriteArrayHeader(3, dest);
			Registry.Write<System.Boolean>(dest, value.compressed);
			Registry.Write<XSMList<NormalizedDisplacement>>(dest, value.positions);
			Registry.Write<XSMList<System.Int32>>(dest, value.skipped);
		}

		public void Read(Stream src, ref beam_positions value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<System.Boolean>(src, ref value.compressed);
			Registry.Read<XSMList<NormalizedDisplacement>>(src, ref value.positions);
			Registry.Read<XSMList<System.Int32>>(src, ref value.skipped);
		}

		public beam_positions DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Record wrapping a single list of twists.
	/// </summary>
	public class beam_velocities
	{
		public XSMList<xde.unity.math.Twist > velocities;

		public override bool Equals(object other)
		{
			// Equal when the twist sequences match element by element and in order.
			return (other is beam_velocities)
				&& (this.velocities.SequenceEqual(((beam_velocities)other).velocities))
				;
		}

		public override Int32 GetHashCode()
		{
			return
				(0)^(this.velocities.GetHashCode())
				;
		}


		public static bool operator ==(beam_velocities l, beam_velocities r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
		           ((l.velocities == r.velocities))
				;
		}

		public static bool operator !=(beam_velocities l, beam_velocities r)
		{
			return !(r == l);
		}
	}

	/// <summary>
	/// Serializer for beam_velocities: a one-field record whose field is a twist list.
	/// </summary>
	public class xde_beam_velocities : ISerializer<beam_velocities>
	{
		public static Int32 size(ref beam_velocities _value)
		{
			int size = 0;
			// The outer header counts one field. The list's own count header follows it.
			size += xsm_headers.headerSize3(1);
			if (_value.velocities != null)
			{
				size += xsm_headers.headerSize3(_value.velocities.Count);
				if (_value.velocities.Count > 0)
				{
				 	if (xde_twistd.fixedSize)
					{
						var first = _value.velocities[0];
						size += _value.velocities.Count * xde_twistd.size(ref first);
					}
					else
					{
						for (int i = 0 ; i < _value.velocities.Count ; ++i)
						{
							var v = _value.velocities[i];
							size += xde_twistd.size(ref v);
						}
					}
				}
			}
			return size;
		}

		public static Int32 serialize(byte[] dest, beam_velocities value, Int32 offset)
		{
			int size = 0;
			size += xsm_headers.serializeArrayHeader(dest, 1, offset+size);
			size += xsm_headers.serializeArrayHeader(dest, value.velocities.Count, offset+size);
			for (int i = 0 ; i < value.velocities.Count ; ++i)
			{
				size += xde_twistd.serialize(dest, value.velocities[i], offset+size);
			}
			return size;
		}

		/// <summary>
		/// Skips the outer header, validates the list count against the remaining bytes, then
		/// reuses or grows the list before decoding each twist in place.
		/// </summary>
		public static Int32 deserialize(byte[] src, ref beam_velocities _value, Int32 offset)
		{
			int size = 0;
			int L = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);

			int len = 0;
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref len);
			// A negative count or one past the end of src throws InvalidDataException.
			if (len < 0 || len > src.Length - (offset+size))
				throw new InvalidDataException("Array length exceeds the remaining input.");
			if (_value.velocities == null)
			{
				_value.velocities = new XSMList<xde.unity.math.Twist>(len);
				for (int i = 0 ; i < len ; ++i)
				{
					_value.velocities[i] = xde_twistd.default_value();
				}
			}
			else if (_value.velocities.Capacity < len)
			{
				var old = _value.velocities.Capacity;
				_value.velocities.Capacity = len;
				for (int i = old ; i < len ; ++i)
				{
					_value.velocities[i] = xde_twistd.default_value();
				}
			}
			_value.velocities.Count = len;
			for (int i = 0 ; i < len ; ++i)
			{
				size += xde_twistd.deserialize(src, ref _value.velocities.Data[i], offset+size);
			}
			return size;
		}

		public static bool fixedSize
		{
			get
			{
				return false;
			}
		}

		public static beam_velocities default_value()
		{
			var result = new beam_velocities();
			result.velocities = new XSMList<xde.unity.math.Twist>();
			return result;
		}

		/// <summary>
		/// Produces three random twists added one by one.
		/// </summary>
		public static beam_velocities random_value()
		{
			beam_velocities result = new beam_velocities();
			int len = 3;
			result.velocities = new XSMList<xde.unity.math.Twist>(len);
			for (int i = 0 ; i < len ; ++i)
			{
				result.velocities.Add(xde_twistd.random_value());
			}
			return result;
		}

		public void Write(Stream dest, beam_velocities value)
		{
			xsm_headers.WriteArrayHeader(1, dest);
			Registry.Write<XSMList<xde.unity.math.Twist>>(dest, value.velocities);
		}

		public void Read(Stream src, ref beam_velocities value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<XSMList<xde.unity.math.Twist>>(src, ref value.velocities);
		}

		public beam_velocities DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Record with an int field alpha and a double field beta.
	/// </summary>
	public class leak_A
	{
		public System.Int32 alpha;
		public System.Double beta;

		/// <summary>
		/// Uses Double.Equals for beta, so two NaN betas are equal here, although == treats them as
		/// unequal.
		/// </summary>
		public override bool Equals(object other)
		{
			return (other is leak_A)
				&& (this.alpha.Equals(((leak_A)other).alpha))
				&& (this.beta.Equals(((leak_A)other).beta))
				;
		}

		public override Int32 GetHashCode()
		{
			return
				(0)^
				(this.alpha.GetHashCode())^
				(this.beta.GetHashCode())
				;
		}


		public static bool operator ==(leak_A l, leak_A r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
				(true) &&
		           ((l.alpha == r.alpha))
				&& ((l.beta == r.beta))
				;
		}

		public static bool operator !=(leak_A l, leak_A r)
		{
			return !(r == l);
		}
	}

	/// <summary>
	/// Serializer for leak_A. With only scalar fields, its fixedSize depends only on the int and
	/// double serializers.
	/// </summary>
	public class xde_leak_A : ISerializer<leak_A>
	{
		public static Int32 size(ref leak_A _value)
		{
			// Header for 2 fields plus the sizes of alpha and beta at their current values.
			return
				0
				+ xsm_headers.headerSize3(2)
				+ xde_int.size( ref _value.alpha )
				+ xde_double.size( ref _value.beta )
				;
		}

		public static Int32 serialize(byte[] dest, leak_A value, Int32 offset)
		{
			int size = 0;
			// Encodes alpha then beta. Deserialize and Read expect this same order.
			size += xsm_headers.serializeArrayHeader(dest, 2, offset+size);
		    size += xde_int.serialize(dest, value.alpha, offset+size);
		    size += xde_double.serialize(dest, value.beta, offset+size);
			return size;
		}

		public static Int32 deserialize(byte[] src, ref leak_A _value, Int32 offset)
		{
			int size = 0;
			int  L = 0;
			// The field count read into L is not used to choose fields. alpha and beta are always
			// read in order.
			size += xsm_headers.deserializeArrayHeader(src, offset+size, ref L);
		    size += xde_int.deserialize(src, ref _value.alpha, offset+size);
		    size += xde_double.deserialize(src, ref _value.beta, offset+size);
			return size;
		}

		/// <summary>
		/// True only when both the int and the double serializers report a fixed size.
		/// </summary>
		public static bool fixedSize
		{
			get
			{
				if (!xde_int.fixedSize) return false;
				if (!xde_double.fixedSize) return false;
				return true;
			}
		}

		public static leak_A default_value()
		{
			var result = new leak_A();
			result.alpha = xde_int.default_value();
			result.beta = xde_double.default_value();
			return result;
		}

		/// <summary>
		/// Each field takes a random value from its scalar serializer.
		/// </summary>
		public static leak_A random_value()
		{
			leak_A result = new leak_A();
			result.alpha = xde_int.random_value();
			result.beta = xde_double.random_value();
			return result;
		}

		public void Write(Stream dest, leak_A value)
		{
			xsm_headers.WriteArrayHeader(2, dest);
			Registry.Write<System.Int32>(dest, value.alpha);
			Registry.Write<System.Double>(dest, value.beta);
		}

		/// <summary>
		/// The header is consumed without using its value. The fields then come back in write
		/// order.
		/// </summary>
		public void Read(Stream src, ref leak_A value)
		{
			xsm_headers.ReadArrayHeader(src);
			Registry.Read<System.Int32>(src, ref value.alpha);
			Registry.Read<System.Double>(src, ref value.beta);
		}

		public leak_A DefaultValue()
		{
			return default_value();
		}
	}

	/// <summary>
	/// Record holding two lists of leak_A, AA and AB.
	/// </summary>
	public class leak_B
	{
		
		public XSMList<leak_A > AA;
		
		public XSMList<leak_A > AB;

		/// <summary>
		/// Equal when both AA and AB match the other record's lists element by element. Each
		/// element is compared through leak_A.Equals.
		/// </summary>
		public override bool Equals(object other)
		{
			return (other is leak_B)
				&& (this.AA.SequenceEqual(((leak_B)other).AA))
				&& (this.AB.SequenceEqual(((leak_B)other).AB))
				;
		}

		/// <summary>
		/// XORs the hash codes of the two list objects, not hashes of their contents.
		/// </summary>
		public override Int32 GetHashCode()
		{
			return
				(0)^
				(this.AA.GetHashCode())^
				(this.AB.GetHashCode())
				;
		}


		/// <summary>
		/// After the null checks, the AA fields and then the AB fields of the two records are
		/// compared with ==.
		/// </summary>
		public static bool operator ==(leak_B l, leak_B r)
		{
			if (ReferenceEquals(l, null))
				return ReferenceEquals(r, null);
			if (ReferenceEquals(r, null))
				return false;
			return
				(true) &&
		           ((l.AA == r.AA))
				&& ((l.AB == r.AB))
				;
		}

		public static bool operator !=(leak_B l, leak_B r)
		{
			return !(r == l);
		}
	}
}
