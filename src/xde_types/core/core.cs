/*
 * Defines contact and collision data types and their serializers, which use the array headers of
 * the msgpack helper. Each value is written as an array header holding its field count, followed
 * by its fields in declaration order. Each list is written as a header holding its element count,
 * followed by its elements. For byte buffers, size measures a value, serialize writes it at an
 * offset and returns the bytes written, and deserialize reads it back into an existing value,
 * reusing its lists. Nested types call the element serializer for each item, so the offset
 * advances through the whole tree. The stream methods Write and Read send the same fields through
 * Registry instead.
 */
using System;
using System.IO;
using System.Linq;

using almedor.serialization.msgpack;

namespace xde_types.core
{
/// <summary>
/// Serializer for contact_grouppair, which has three fields: groupA, groupB and body_pairs. Every
/// struct header it writes or measures therefore announces 3. Changing the field set means updating
/// that count and the field order together in size, serialize, deserialize, Write and Read.
/// </summary>
public class xde_contact_grouppair : ISerializer< xde_types.core.contact_grouppair >
{
	/// <summary>
	/// Sums the sizes of the pieces serialize writes, in the same order, so a caller can size dest
	/// before writing. If the body pair serializer reports a fixed size, the first element is
	/// measured once and multiplied. For 4 pairs of S bytes each, that adds header(4) + 4·S instead
	/// of looping. A null body_pairs adds neither a list header nor any elements.
	/// </summary>
	public static int size( ref xde_types.core.contact_grouppair _value)
	{
		int size  = 0;

		// The 3 is the field count that goes into the class header, not a byte count.
		size += almedor.serialization.msgpack.xsm_headers.headerSize3( 3 );
		size += xde_int.size( ref _value.groupA );
		size += xde_int.size( ref _value.groupB );

		if( _value.body_pairs != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.body_pairs.Count );

			// An empty list contributes only its header, and this guard keeps body_pairs[0] from
			// being read when there is no element.
			if(_value.body_pairs.Count >0)
			{
				if( (xde_types.core.xde_contact_bodypair.fixedSize)   )  
				{  
					xde_types.core.contact_bodypair tmp = _value.body_pairs[0];  
					// The first element is copied into tmp because size takes its argument by ref.
					size += _value.body_pairs.Count* xde_types.core.xde_contact_bodypair.size( ref tmp );  
				}
				else
				{
					// When element sizes may differ, each pair is measured on its own and the
					// results are added up.
					for( int a = 0;  a<_value.body_pairs.Count;  a++ )  
					{ 
						xde_types.core.contact_bodypair obj = _value.body_pairs[a];  
						size += xde_types.core.xde_contact_bodypair.size( ref obj ); 
					}
				}
			}
		}
		return size;
	}

	/// <summary>
	/// Writes value into dest starting at offset and returns the bytes written. size acts as a
	/// cursor relative to offset, so each call writes immediately after the previous one. dest must
	/// already hold at least size(value) bytes from offset. body_pairs must be non-null, because
	/// its Count is read directly.
	/// </summary>
	public static int serialize( byte[] dest,  xde_types.core.contact_grouppair value, int offset)
	{
		int size  = 0;  //The writing position -- counts bytes written.


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, 3, offset+size );  //class/struct header

		 size += xde_int.serialize( dest,  value.groupA, offset + size );
		 size += xde_int.serialize( dest,  value.groupB, offset + size );


		 // This list header carries the element count that deserialize reads back to size the
		 // list.
		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.body_pairs.Count, offset+size );

		for(int i = 0;  i < value.body_pairs.Count;  i++)
		{
			size+= xde_types.core.xde_contact_bodypair.serialize(dest, value.body_pairs[i], offset + size);
		}

		return size;
	}

	/// <summary>
	/// Reads a contact_grouppair from src at offset into _value and returns the bytes consumed, so
	/// a parent reader can continue right after it. Fields are read in the order serialize wrote
	/// them. The existing body_pairs storage is reused where possible instead of being replaced.
	/// </summary>
	public static  int deserialize(byte[] src, ref  xde_types.core.contact_grouppair _value, int offset)
	{
		int size  = 0;  //The reading position -- counts bytes read.

		int arrayElements = 0;  //Number of elements in each array (can be updated on each call to decoding function)

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref arrayElements);  //class header

		size += xde_int.deserialize( src, ref _value.groupA, offset + size );
		size += xde_int.deserialize( src, ref _value.groupB, offset + size );


		int count = 0;

		// After this call, count holds the number of body pairs that follow in src.
		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		// If there is no list yet, one is created with room for count items. Each slot is seeded
		// with a default pair, so the in-place decode below has an element to fill.
		if( _value.body_pairs == null )
		{
			_value.body_pairs = new XSMList<xde_types.core.contact_bodypair> (count);

			for (int a = 0; a < count; a++)
				_value.body_pairs[a] =  xde_types.core.xde_contact_bodypair.default_value();
		} 
		else if( _value.body_pairs.Capacity < count )
		{
			// If the list exists but is too small, it grows to count, and only the new slots from
			// the old capacity upward get defaults. Slots below that keep their old pairs, which
			// the decode then overwrites. Example: capacity 2 and count 5 seed slots 2, 3 and 4.
			int oldCapacity = _value.body_pairs.Capacity;
			_value.body_pairs.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.body_pairs[a] =  xde_types.core.xde_contact_bodypair.default_value();
		}

		// Count is set to the decoded count in every branch, including when a reused list held
		// more items before.
		_value.body_pairs.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			// Each pair is decoded by ref straight into the list's Data array, so existing element
			// storage is filled in place.
			size+= xde_types.core.xde_contact_bodypair.deserialize(src, ref _value.body_pairs.Data[a], offset + size);
		}

		return size;
	}


	/// <summary>
	/// Returns false, so a container of grouppairs takes the per-element loop in its size instead
	/// of multiplying one element's size.
	/// </summary>
	public static bool fixedSize
	{
		get
		{ 
			return false;
		}
	}

	/// <summary>
	/// The group ids come from xde_int.default_value. The list is empty but non-null, so serialize
	/// can read body_pairs.Count on a fresh default value.
	/// </summary>
	public static  xde_types.core.contact_grouppair  default_value()
	{
		return new xde_types.core.contact_grouppair() {
			groupA = xde_int.default_value(), 
			groupB = xde_int.default_value(), 
			body_pairs = new XSMList<xde_types.core.contact_bodypair>()
		};
	}
	/// <summary>
	/// Builds random group ids and exactly three random body pairs. The list is created with
	/// capacity 3 and filled with Add.
	/// </summary>
	public static  xde_types.core.contact_grouppair  random_value()
	{
		xde_types.core.contact_grouppair value = new xde_types.core.contact_grouppair();

		value.groupA = xde_int.random_value();
		value.groupB = xde_int.random_value();

		const int size = 3;

		value.body_pairs = new XSMList< xde_types.core.contact_bodypair >(size);
		for( int a = 0;  a < size;  a++ )
		{
			value.body_pairs.Add( xde_types.core.xde_contact_bodypair.random_value ()  );
		}

		return value;
	}

	/// <summary>
	/// Stream counterpart of serialize. It writes the 3-field header, then each field through
	/// Registry by its static type. The body_pairs list is handed to Registry whole rather than
	/// looped over here.
	/// </summary>
	public void Write (Stream dest,  xde_types.core.contact_grouppair value)
	{
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader( 3, dest);

		almedor.serialization.msgpack.Registry.Write<int>( dest,  value.groupA);
		almedor.serialization.msgpack.Registry.Write<int>( dest,  value.groupB);


		almedor.serialization.msgpack.Registry.Write<XSMList< xde_types.core.contact_bodypair >>(dest, value.body_pairs);
	}

	/// <summary>
	/// Reads and drops the field count from the class header, then reads the fields back in the
	/// order Write wrote them, each by ref into the value's own field.
	/// </summary>
	public void Read (Stream src, ref  xde_types.core.contact_grouppair value)
	{

		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader (src);  
		almedor.serialization.msgpack.Registry.Read<int>( src,  ref value.groupA );
		almedor.serialization.msgpack.Registry.Read<int>( src,  ref value.groupB );

		almedor.serialization.msgpack.Registry.Read<XSMList< xde_types.core.contact_bodypair >>(src, ref value.body_pairs);
	}

	/// <summary>
	/// Instance form of default_value, for callers that hold the serializer through ISerializer.
	/// </summary>
	public  xde_types.core.contact_grouppair DefaultValue()
	{
		return default_value();
	}
}//end of xde_contact_grouppair class



/// <summary>
/// Holds a single list of group pairs, and equality is defined only over that list.
/// </summary>
public class group_contact_events
{
	public XSMList< xde_types.core.contact_grouppair > group_pairs;

	/// <summary>
	/// Compares group_pairs element by element with SequenceEqual, which uses each grouppair's
	/// Equals. Both lists must be non-null, because SequenceEqual throws ArgumentNullException on a
	/// null source.
	/// </summary>
	public override bool Equals (object value)
	{
		return value is xde_types.core.group_contact_events
				&& group_pairs.SequenceEqual(((xde_types.core.group_contact_events)value).group_pairs)
		;
	}
	/// <summary>
	/// XORs the field hashes, starting from 0. With one field, the result is just
	/// group_pairs.GetHashCode(), and a null list throws NullReferenceException.
	/// </summary>
	public override int GetHashCode ()
	{
		int __hash__ = 0; 
		__hash__ ^= this.group_pairs.GetHashCode ();
			return __hash__;
	}

	/// <summary>
	/// Two nulls are equal and a single null is unequal. Otherwise the group_pairs fields are
	/// compared with ==, whereas Equals uses SequenceEqual.
	/// </summary>
	public static bool operator== (xde_types.core.group_contact_events left, xde_types.core.group_contact_events right)
	{
		if (object.ReferenceEquals (left, null))
			return object.ReferenceEquals (right, null);

		if (object.ReferenceEquals (right, null))
			return false;


		return (left.group_pairs == right.group_pairs)
			;
	}
	/// <summary>
	/// Defined as the negation of ==, so the two operators always give opposite answers.
	/// </summary>
	public static bool operator!= (xde_types.core.group_contact_events left, xde_types.core.group_contact_events right)
	{
		return !(left == right);
	}
}//end of group_contact_events class

/// <summary>
/// Serializer for group_contact_events. Its only field is group_pairs, so the struct header
/// announces 1, followed by a nested array of grouppair encodings.
/// </summary>
public class xde_group_contact_events : ISerializer< xde_types.core.group_contact_events >
{
	/// <summary>
	/// Because xde_contact_grouppair.fixedSize returns false, the loop branch runs whenever the
	/// list has items. Example: two pairs carrying 1 and 4 body pairs give header(1) + header(2) +
	/// size(first) + size(second), each measured with its own list length.
	/// </summary>
	public static int size( ref xde_types.core.group_contact_events _value)
	{
		int size  = 0;

		size += almedor.serialization.msgpack.xsm_headers.headerSize3( 1 );

		if( _value.group_pairs != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.group_pairs.Count );

			if(_value.group_pairs.Count >0)
			{
				if( (xde_types.core.xde_contact_grouppair.fixedSize)   )  
				{  
					xde_types.core.contact_grouppair tmp = _value.group_pairs[0];  
					size += _value.group_pairs.Count* xde_types.core.xde_contact_grouppair.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.group_pairs.Count;  a++ )  
					{ 
						xde_types.core.contact_grouppair obj = _value.group_pairs[a];  
						size += xde_types.core.xde_contact_grouppair.size( ref obj ); 
					}
				}
			}
		}
		return size;
	}

	/// <summary>
	/// Writes the 1-field header, then the list header with group_pairs.Count, then each grouppair
	/// in turn. Each call returns its length, so the next one starts right after it. group_pairs
	/// must be non-null.
	/// </summary>
	public static int serialize( byte[] dest,  xde_types.core.group_contact_events value, int offset)
	{
		int size  = 0;  //The writing position -- counts bytes written.


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, 1, offset+size );  //class/struct header


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.group_pairs.Count, offset+size );

		for(int i = 0;  i < value.group_pairs.Count;  i++)
		{
			size+= xde_types.core.xde_contact_grouppair.serialize(dest, value.group_pairs[i], offset + size);
		}

		return size;
	}

	/// <summary>
	/// Mirrors serialize. It reads the class header and the list count, then prepares group_pairs
	/// with the same null, grow and reuse steps used for body_pairs in xde_contact_grouppair. It
	/// then decodes each grouppair in place.
	/// </summary>
	public static  int deserialize(byte[] src, ref  xde_types.core.group_contact_events _value, int offset)
	{
		int size  = 0;  //The reading position -- counts bytes read.

		int arrayElements = 0;  //Number of elements in each array (can be updated on each call to decoding function)

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref arrayElements);  //class header


		int count = 0;

		// After this call, count holds the number of group pairs that follow in src.
		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.group_pairs == null )
		{
			_value.group_pairs = new XSMList<xde_types.core.contact_grouppair> (count);

			for (int a = 0; a < count; a++)
				_value.group_pairs[a] =  xde_types.core.xde_contact_grouppair.default_value();
		} 
		else if( _value.group_pairs.Capacity < count )
		{
			int oldCapacity = _value.group_pairs.Capacity;
			_value.group_pairs.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.group_pairs[a] =  xde_types.core.xde_contact_grouppair.default_value();
		}

		_value.group_pairs.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			// Passing Data[a] by ref lets the nested deserializer fill that slot directly,
			// including reusing the body_pairs list already held by a kept slot.
			size+= xde_types.core.xde_contact_grouppair.deserialize(src, ref _value.group_pairs.Data[a], offset + size);
		}

		return size;
	}


	/// <summary>
	/// Returns false because each grouppair's encoded length depends on how many body pairs it
	/// carries.
	/// </summary>
	public static bool fixedSize
	{
		get
		{ 
			return false;
		}
	}

	/// <summary>
	/// An empty, non-null list, which is the smallest value serialize accepts.
	/// </summary>
	public static  xde_types.core.group_contact_events  default_value()
	{
		return new xde_types.core.group_contact_events() {
			group_pairs = new XSMList<xde_types.core.contact_grouppair>()
		};
	}
	/// <summary>
	/// Builds three random grouppairs, each carrying three random body pairs.
	/// </summary>
	public static  xde_types.core.group_contact_events  random_value()
	{
		xde_types.core.group_contact_events value = new xde_types.core.group_contact_events();


		const int size = 3;

		value.group_pairs = new XSMList< xde_types.core.contact_grouppair >(size);
		for( int a = 0;  a < size;  a++ )
		{
			value.group_pairs.Add( xde_types.core.xde_contact_grouppair.random_value ()  );
		}

		return value;
	}

	/// <summary>
	/// The header count 1 must match the number of Registry calls below.
	/// </summary>
	public void Write (Stream dest,  xde_types.core.group_contact_events value)
	{
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader( 1, dest);


		almedor.serialization.msgpack.Registry.Write<XSMList< xde_types.core.contact_grouppair >>(dest, value.group_pairs);
	}

	/// <summary>
	/// Reads and drops the field count, then reads the whole group_pairs list back through Registry
	/// by ref.
	/// </summary>
	public void Read (Stream src, ref  xde_types.core.group_contact_events value)
	{

		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader (src);  

		almedor.serialization.msgpack.Registry.Read<XSMList< xde_types.core.contact_grouppair >>(src, ref value.group_pairs);
	}

	public  xde_types.core.group_contact_events DefaultValue()
	{
		return default_value();
	}
}//end of xde_group_contact_events class



/// <summary>
/// Holds two lists: group_bodies of vector_int and interactions of group_interaction. Nothing in
/// this class ties their lengths together.
/// </summary>
public class collision_rule_data
{
	public XSMList< vector_int > group_bodies;
	public XSMList< xde_types.core.group_interaction > interactions;

	/// <summary>
	/// Compares both lists element by element, so all four lists involved must be non-null.
	/// &amp;&amp; stops at the first mismatch, so interactions is not compared when group_bodies
	/// already differ.
	/// </summary>
	public override bool Equals (object value)
	{
		return value is xde_types.core.collision_rule_data
				&& group_bodies.SequenceEqual(((xde_types.core.collision_rule_data)value).group_bodies)
				&& interactions.SequenceEqual(((xde_types.core.collision_rule_data)value).interactions)
		;
	}
	/// <summary>
	/// XOR of the two list hashes, starting from 0. A null list in either field throws.
	/// </summary>
	public override int GetHashCode ()
	{
		int __hash__ = 0; 
		__hash__ ^= this.group_bodies.GetHashCode ();
		__hash__ ^= this.interactions.GetHashCode ();
			return __hash__;
	}

	/// <summary>
	/// Handles null the same way as the other operators here. Starting from true lets each field
	/// add one &amp;&amp; clause, and each field is compared with ==.
	/// </summary>
	public static bool operator== (xde_types.core.collision_rule_data left, xde_types.core.collision_rule_data right)
	{
		if (object.ReferenceEquals (left, null))
			return object.ReferenceEquals (right, null);

		if (object.ReferenceEquals (right, null))
			return false;


		return true
			&& (left.group_bodies == right.group_bodies)
			&& (left.interactions == right.interactions)
			;
	}
	public static bool operator!= (xde_types.core.collision_rule_data left, xde_types.core.collision_rule_data right)
	{
		return !(left == right);
	}
}//end of collision_rule_data class

/// <summary>
/// Serializer with a 2-field header: group_bodies is written first, then interactions. That order
/// must be the same in every method below.
/// </summary>
public class xde_collision_rule_data : ISerializer< xde_types.core.collision_rule_data >
{
	/// <summary>
	/// Measures each list independently and skips it when null. Element sizes come from
	/// xde_vector_int and xde_group_interaction, and are multiplied from the first element when
	/// that serializer reports a fixed size.
	/// </summary>
	public static int size( ref xde_types.core.collision_rule_data _value)
	{
		int size  = 0;

		size += almedor.serialization.msgpack.xsm_headers.headerSize3( 2 );

		if( _value.group_bodies != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.group_bodies.Count );

			if(_value.group_bodies.Count >0)
			{
				if( (xde_types.xde_vector_int.fixedSize)   )  
				{  
					 vector_int tmp = _value.group_bodies[0];  
					size += _value.group_bodies.Count* xde_types.xde_vector_int.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.group_bodies.Count;  a++ )  
					{ 
						 vector_int obj = _value.group_bodies[a];  
						size += xde_types.xde_vector_int.size( ref obj ); 
					}
				}
			}
		}
		if( _value.interactions != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.interactions.Count );

			if(_value.interactions.Count >0)
			{
				if( (xde_types.core.xde_group_interaction.fixedSize)   )  
				{  
					 xde_types.core.group_interaction tmp = _value.interactions[0];  
					size += _value.interactions.Count* xde_types.core.xde_group_interaction.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.interactions.Count;  a++ )  
					{ 
						 xde_types.core.group_interaction obj = _value.interactions[a];  
						size += xde_types.core.xde_group_interaction.size( ref obj ); 
					}
				}
			}
		}
		return size;
	}

	/// <summary>
	/// Both lists must be non-null. Example: 3 bodies and 2 interactions give header(2), header(3),
	/// three vector_int encodings, header(2) and two interaction encodings, all contiguous from
	/// offset.
	/// </summary>
	public static int serialize( byte[] dest,  xde_types.core.collision_rule_data value, int offset)
	{
		int size  = 0;  //The writing position -- counts bytes written.


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, 2, offset+size );  //class/struct header


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.group_bodies.Count, offset+size );

		for(int i = 0;  i < value.group_bodies.Count;  i++)
		{
			size+= xde_types.xde_vector_int.serialize(dest, value.group_bodies[i], offset + size);
		}


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.interactions.Count, offset+size );

		for(int i = 0;  i < value.interactions.Count;  i++)
		{
			size+= xde_types.core.xde_group_interaction.serialize(dest, value.interactions[i], offset + size);
		}

		return size;
	}

	/// <summary>
	/// Decodes group_bodies and then interactions. Each list gets the same null, grow and reuse
	/// steps before its elements are decoded by ref into Data.
	/// </summary>
	public static  int deserialize(byte[] src, ref  xde_types.core.collision_rule_data _value, int offset)
	{
		int size  = 0;  //The reading position -- counts bytes read.

		int arrayElements = 0;  //Number of elements in each array (can be updated on each call to decoding function)

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref arrayElements);  //class header


		int count = 0;

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.group_bodies == null )
		{
			_value.group_bodies = new XSMList< vector_int > (count);

			for (int a = 0; a < count; a++)
				_value.group_bodies[a] =  xde_types.xde_vector_int.default_value();
		} 
		else if( _value.group_bodies.Capacity < count )
		{
			int oldCapacity = _value.group_bodies.Capacity;
			_value.group_bodies.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.group_bodies[a] =  xde_types.xde_vector_int.default_value();
		}

		_value.group_bodies.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			size+= xde_types.xde_vector_int.deserialize(src, ref _value.group_bodies.Data[a], offset + size);
		}

		// count is reused for the second list. It is overwritten here with the interactions count,
		// after the group_bodies loop has finished with it.
		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.interactions == null )
		{
			_value.interactions = new XSMList< xde_types.core.group_interaction > (count);

			for (int a = 0; a < count; a++)
				_value.interactions[a] =  xde_types.core.xde_group_interaction.default_value();
		} 
		else if( _value.interactions.Capacity < count )
		{
			int oldCapacity = _value.interactions.Capacity;
			_value.interactions.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.interactions[a] =  xde_types.core.xde_group_interaction.default_value();
		}

		_value.interactions.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			size+= xde_types.core.xde_group_interaction.deserialize(src, ref _value.interactions.Data[a], offset + size);
		}

		return size;
	}


	/// <summary>
	/// Returns false because both fields are variable-length lists.
	/// </summary>
	public static bool fixedSize
	{
		get
		{ 
			return false;
		}
	}

	/// <summary>
	/// Both lists are empty and non-null, so serialize can read their Count.
	/// </summary>
	public static  xde_types.core.collision_rule_data  default_value()
	{
		return new xde_types.core.collision_rule_data() {
			group_bodies = new XSMList< vector_int >(),
			interactions = new XSMList< xde_types.core.group_interaction >()
		};
	}
	/// <summary>
	/// Builds three random bodies and three random interactions, with a separate constant for each
	/// list length.
	/// </summary>
	public static  xde_types.core.collision_rule_data  random_value()
	{
		xde_types.core.collision_rule_data value = new xde_types.core.collision_rule_data();


		const int size = 3;

		value.group_bodies = new XSMList< vector_int >(size);
		for( int a = 0;  a < size;  a++ )
		{
			value.group_bodies.Add( xde_types.xde_vector_int.random_value ()  );
		}

		const int size1 = 3;

		value.interactions = new XSMList< xde_types.core.group_interaction >(size1);
		for( int a = 0;  a < size1;  a++ )
		{
			value.interactions.Add( xde_types.core.xde_group_interaction.random_value ()  );
		}

		return value;
	}

	/// <summary>
	/// The header count 2 matches the two Registry writes, which are in the same order as
	/// serialize.
	/// </summary>
	public void Write (Stream dest,  xde_types.core.collision_rule_data value)
	{
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader( 2, dest);


		almedor.serialization.msgpack.Registry.Write<XSMList< vector_int >>(dest, value.group_bodies);
		almedor.serialization.msgpack.Registry.Write<XSMList< xde_types.core.group_interaction >>(dest, value.interactions);
	}

	/// <summary>
	/// Reads and drops the field count, then reads both lists back in write order.
	/// </summary>
	public void Read (Stream src, ref  xde_types.core.collision_rule_data value)
	{

		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader (src);  

		almedor.serialization.msgpack.Registry.Read<XSMList< vector_int >>(src, ref value.group_bodies);
		almedor.serialization.msgpack.Registry.Read<XSMList< xde_types.core.group_interaction >>(src, ref value.interactions);
	}

	public  xde_types.core.collision_rule_data DefaultValue()
	{
		return default_value();
	}
}//end of xde_collision_rule_data class



/// <summary>
/// Holds three separate lists: body_refs (long), group_refs (int) and adding (bool). Each list is
/// serialized with its own count, so nothing here forces them to have equal lengths.
/// </summary>
public class group_changes
{
	public XSMList< long > body_refs;
	public XSMList< int > group_refs;
	public XSMList< bool > adding;

	/// <summary>
	/// Compares all three lists element by element, in field order, and stops at the first
	/// difference. Every list on both sides must be non-null.
	/// </summary>
	public override bool Equals (object value)
	{
		return value is xde_types.core.group_changes
				&& body_refs.SequenceEqual(((xde_types.core.group_changes)value).body_refs)
				&& group_refs.SequenceEqual(((xde_types.core.group_changes)value).group_refs)
				&& adding.SequenceEqual(((xde_types.core.group_changes)value).adding)
		;
	}
	/// <summary>
	/// XOR of the three list hashes. XOR is order-insensitive, so the same three hashes in any
	/// arrangement give the same result.
	/// </summary>
	public override int GetHashCode ()
	{
		int __hash__ = 0; 
		__hash__ ^= this.body_refs.GetHashCode ();
		__hash__ ^= this.group_refs.GetHashCode ();
		__hash__ ^= this.adding.GetHashCode ();
			return __hash__;
	}

	/// <summary>
	/// Two nulls are equal and a single null is unequal. Otherwise each of the three fields is
	/// compared with ==.
	/// </summary>
	public static bool operator== (xde_types.core.group_changes left, xde_types.core.group_changes right)
	{
		if (object.ReferenceEquals (left, null))
			return object.ReferenceEquals (right, null);

		if (object.ReferenceEquals (right, null))
			return false;


		return true
			&& (left.body_refs == right.body_refs)
			&& (left.group_refs == right.group_refs)
			&& (left.adding == right.adding)
			;
	}
	public static bool operator!= (xde_types.core.group_changes left, xde_types.core.group_changes right)
	{
		return !(left == right);
	}
}//end of group_changes class

/// <summary>
/// Serializer with a 3-field header. body_refs elements go through xde_ref, group_refs through
/// xde_int and adding through xde_bool, always in that order.
/// </summary>
public class xde_group_changes : ISerializer< xde_types.core.group_changes >
{
	/// <summary>
	/// For each non-null list, adds the header for its count, then either count × the first
	/// element's size when the element serializer reports a fixed size, or a sum over all elements.
	/// Example: 5 flags of B bytes each add header(5) + 5·B.
	/// </summary>
	public static int size( ref xde_types.core.group_changes _value)
	{
		int size  = 0;

		size += almedor.serialization.msgpack.xsm_headers.headerSize3( 3 );

		if( _value.body_refs != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.body_refs.Count );

			if(_value.body_refs.Count >0)
			{
				if( (xde_ref.fixedSize)   )  
				{  
					// The long is copied into a local because xde_ref.size takes it by ref.
					long tmp = _value.body_refs[0];  
					size += _value.body_refs.Count* xde_ref.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.body_refs.Count;  a++ )  
					{ 
						long obj = _value.body_refs[a];  
						size += xde_ref.size( ref obj ); 
					}
				}
			}
		}
		if( _value.group_refs != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.group_refs.Count );

			if(_value.group_refs.Count >0)
			{
				if( (xde_int.fixedSize)   )  
				{  
					int tmp = _value.group_refs[0];  
					size += _value.group_refs.Count* xde_int.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.group_refs.Count;  a++ )  
					{ 
						int obj = _value.group_refs[a];  
						size += xde_int.size( ref obj ); 
					}
				}
			}
		}
		if( _value.adding != null )  
		{ 
			size += almedor.serialization.msgpack.xsm_headers.headerSize3( _value.adding.Count );

			if(_value.adding.Count >0)
			{
				if( (xde_bool.fixedSize)   )  
				{  
					bool tmp = _value.adding[0];  
					size += _value.adding.Count* xde_bool.size( ref tmp );  
				}
				else
				{
					for( int a = 0;  a<_value.adding.Count;  a++ )  
					{ 
						bool obj = _value.adding[a];  
						size += xde_bool.size( ref obj ); 
					}
				}
			}
		}
		return size;
	}

	/// <summary>
	/// Writes the 3-field header, then each list as its own count header followed by its values.
	/// All three lists must be non-null.
	/// </summary>
	public static int serialize( byte[] dest,  xde_types.core.group_changes value, int offset)
	{
		int size  = 0;  //The writing position -- counts bytes written.


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, 3, offset+size );  //class/struct header


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.body_refs.Count, offset+size );

		for(int i = 0;  i < value.body_refs.Count;  i++)
		{
			size+= xde_ref.serialize(dest, value.body_refs[i], offset + size);
		}


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.group_refs.Count, offset+size );

		for(int i = 0;  i < value.group_refs.Count;  i++)
		{
			size+= xde_int.serialize(dest, value.group_refs[i], offset + size);
		}


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, value.adding.Count, offset+size );

		for(int i = 0;  i < value.adding.Count;  i++)
		{
			size+= xde_bool.serialize(dest, value.adding[i], offset + size);
		}

		return size;
	}

	/// <summary>
	/// Decodes body_refs, group_refs and adding in that order. Each list is created, grown or
	/// reused as in the other deserializers, then its values are written in place into Data.
	/// </summary>
	public static  int deserialize(byte[] src, ref  xde_types.core.group_changes _value, int offset)
	{
		int size  = 0;  //The reading position -- counts bytes read.

		int arrayElements = 0;  //Number of elements in each array (can be updated on each call to decoding function)

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref arrayElements);  //class header


		int count = 0;

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.body_refs == null )
		{
			_value.body_refs = new XSMList< long > (count);

			for (int a = 0; a < count; a++)
				_value.body_refs[a] =  xde_ref.default_value();
		} 
		else if( _value.body_refs.Capacity < count )
		{
			int oldCapacity = _value.body_refs.Capacity;
			_value.body_refs.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.body_refs[a] =  xde_ref.default_value();
		}

		_value.body_refs.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			size+= xde_ref.deserialize(src, ref _value.body_refs.Data[a], offset + size);
		}

		// count now takes the group_refs length; the body_refs loop above has already finished
		// with it.
		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.group_refs == null )
		{
			_value.group_refs = new XSMList< int > (count);

			for (int a = 0; a < count; a++)
				_value.group_refs[a] =  xde_int.default_value();
		} 
		else if( _value.group_refs.Capacity < count )
		{
			int oldCapacity = _value.group_refs.Capacity;
			_value.group_refs.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.group_refs[a] =  xde_int.default_value();
		}

		_value.group_refs.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			size+= xde_int.deserialize(src, ref _value.group_refs.Data[a], offset + size);
		}

		// count is overwritten again, this time with the length of adding.
		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref count);


		if( _value.adding == null )
		{
			_value.adding = new XSMList< bool > (count);

			for (int a = 0; a < count; a++)
				_value.adding[a] =  xde_bool.default_value();
		} 
		else if( _value.adding.Capacity < count )
		{
			int oldCapacity = _value.adding.Capacity;
			_value.adding.Capacity = count;

			for (int a = oldCapacity; a < count; a++)
				_value.adding[a] =  xde_bool.default_value();
		}

		_value.adding.Count = count;


		for(int a = 0;  a < count;  a++)
		{

			size+= xde_bool.deserialize(src, ref _value.adding.Data[a], offset + size);
		}

		return size;
	}


	/// <summary>
	/// Returns false because all three fields are variable-length lists.
	/// </summary>
	public static bool fixedSize
	{
		get
		{ 
			return false;
		}
	}

	/// <summary>
	/// Three empty, non-null lists, so serialize can read each Count.
	/// </summary>
	public static  xde_types.core.group_changes  default_value()
	{
		return new xde_types.core.group_changes() {
			body_refs = new XSMList< long >(),
			group_refs = new XSMList< int >(),
			adding = new XSMList< bool >()
		};
	}
	/// <summary>
	/// Builds three random entries in each list. The lists are filled independently, so the index
	/// positions have no relation to each other.
	/// </summary>
	public static  xde_types.core.group_changes  random_value()
	{
		xde_types.core.group_changes value = new xde_types.core.group_changes();


		const int size = 3;

		value.body_refs = new XSMList< long >(size);
		for( int a = 0;  a < size;  a++ )
		{
			value.body_refs.Add( xde_ref.random_value ()  );
		}

		const int size1 = 3;

		value.group_refs = new XSMList< int >(size1);
		for( int a = 0;  a < size1;  a++ )
		{
			value.group_refs.Add( xde_int.random_value ()  );
		}

		const int size2 = 3;

		value.adding = new XSMList< bool >(size2);
		for( int a = 0;  a < size2;  a++ )
		{
			value.adding.Add( xde_bool.random_value ()  );
		}

		return value;
	}

	/// <summary>
	/// The header count 3 matches the three Registry writes, in the order body_refs, group_refs,
	/// adding.
	/// </summary>
	public void Write (Stream dest,  xde_types.core.group_changes value)
	{
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader( 3, dest);


		almedor.serialization.msgpack.Registry.Write<XSMList< long >>(dest, value.body_refs);
		almedor.serialization.msgpack.Registry.Write<XSMList< int >>(dest, value.group_refs);
		almedor.serialization.msgpack.Registry.Write<XSMList< bool >>(dest, value.adding);
	}

	/// <summary>
	/// Reads and drops the field count, then reads the three lists back in write order.
	/// </summary>
	public void Read (Stream src, ref  xde_types.core.group_changes value)
	{

		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader (src);  

		almedor.serialization.msgpack.Registry.Read<XSMList< long >>(src, ref value.body_refs);
		almedor.serialization.msgpack.Registry.Read<XSMList< int >>(src, ref value.group_refs);
		almedor.serialization.msgpack.Registry.Read<XSMList< bool >>(src, ref value.adding);
	}

	public  xde_types.core.group_changes DefaultValue()
	{
		return default_value();
	}
}//end of xde_group_changes class



/// <summary>
/// Holds seven double fields: tx, ty, tz, rx, ry, rz and rw. It has no lists, so its encoded size
/// depends only on how xde_double encodes each value.
/// </summary>
public class generic_joint_position
{
	public double tx;
	public double ty;
	public double tz;
	public double rx;
	public double ry;
	public double rz;
	public double rw;

	/// <summary>
	/// Uses double.Equals per field, and double.Equals treats NaN as equal to NaN. operator== below
	/// uses == instead, where NaN never equals itself, so the two can disagree when a field is NaN.
	/// </summary>
	public override bool Equals (object value)
	{
		return value is xde_types.core.generic_joint_position
				&& tx.Equals(((xde_types.core.generic_joint_position)value).tx)
				&& ty.Equals(((xde_types.core.generic_joint_position)value).ty)
				&& tz.Equals(((xde_types.core.generic_joint_position)value).tz)
				&& rx.Equals(((xde_types.core.generic_joint_position)value).rx)
				&& ry.Equals(((xde_types.core.generic_joint_position)value).ry)
				&& rz.Equals(((xde_types.core.generic_joint_position)value).rz)
				&& rw.Equals(((xde_types.core.generic_joint_position)value).rw)
		;
	}
	/// <summary>
	/// XOR of the seven double hashes. XOR is order-insensitive, so swapping the values of tx and
	/// ty leaves the hash unchanged.
	/// </summary>
	public override int GetHashCode ()
	{
		int __hash__ = 0; 
		__hash__ ^= this.tx.GetHashCode ();
		__hash__ ^= this.ty.GetHashCode ();
		__hash__ ^= this.tz.GetHashCode ();
		__hash__ ^= this.rx.GetHashCode ();
		__hash__ ^= this.ry.GetHashCode ();
		__hash__ ^= this.rz.GetHashCode ();
		__hash__ ^= this.rw.GetHashCode ();
			return __hash__;
	}

	/// <summary>
	/// Two nulls are equal and a single null is unequal. Otherwise all seven doubles must match
	/// under ==.
	/// </summary>
	public static bool operator== (xde_types.core.generic_joint_position left, xde_types.core.generic_joint_position right)
	{
		if (object.ReferenceEquals (left, null))
			return object.ReferenceEquals (right, null);

		if (object.ReferenceEquals (right, null))
			return false;


		return true
			&& (left.tx == right.tx)
			&& (left.ty == right.ty)
			&& (left.tz == right.tz)
			&& (left.rx == right.rx)
			&& (left.ry == right.ry)
			&& (left.rz == right.rz)
			&& (left.rw == right.rw)
			;
	}
	public static bool operator!= (xde_types.core.generic_joint_position left, xde_types.core.generic_joint_position right)
	{
		return !(left == right);
	}
}//end of generic_joint_position class

/// <summary>
/// Encodes the seven doubles as a 7-element array, in the order tx, ty, tz, rx, ry, rz, rw.
/// </summary>
public class xde_generic_joint_position : ISerializer< xde_types.core.generic_joint_position >
{
	/// <summary>
	/// Adds the header for 7 plus the size of each double. If xde_double encodes every double in D
	/// bytes, this is header(7) + 7·D, the same for every value.
	/// </summary>
	public static int size( ref xde_types.core.generic_joint_position _value)
	{
		int size  = 0;

		size += almedor.serialization.msgpack.xsm_headers.headerSize3( 7 );
		size += xde_double.size( ref _value.tx );
		size += xde_double.size( ref _value.ty );
		size += xde_double.size( ref _value.tz );
		size += xde_double.size( ref _value.rx );
		size += xde_double.size( ref _value.ry );
		size += xde_double.size( ref _value.rz );
		size += xde_double.size( ref _value.rw );
		return size;
	}

	/// <summary>
	/// Writes the 7-field header and then the doubles in declaration order, advancing the cursor
	/// after each one.
	/// </summary>
	public static int serialize( byte[] dest,  xde_types.core.generic_joint_position value, int offset)
	{
		int size  = 0;  //The writing position -- counts bytes written.


		 size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader (dest, 7, offset+size );  //class/struct header

		 size += xde_double.serialize( dest,  value.tx, offset + size );
		 size += xde_double.serialize( dest,  value.ty, offset + size );
		 size += xde_double.serialize( dest,  value.tz, offset + size );
		 size += xde_double.serialize( dest,  value.rx, offset + size );
		 size += xde_double.serialize( dest,  value.ry, offset + size );
		 size += xde_double.serialize( dest,  value.rz, offset + size );
		 size += xde_double.serialize( dest,  value.rw, offset + size );

		return size;
	}

	/// <summary>
	/// Reads the seven doubles by ref, in write order, straight into _value. No allocation is
	/// needed because there are no lists.
	/// </summary>
	public static  int deserialize(byte[] src, ref  xde_types.core.generic_joint_position _value, int offset)
	{
		int size  = 0;  //The reading position -- counts bytes read.

		int arrayElements = 0;  //Number of elements in each array (can be updated on each call to decoding function)

		size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + size, ref arrayElements);  //class header

		size += xde_double.deserialize( src, ref _value.tx, offset + size );
		size += xde_double.deserialize( src, ref _value.ty, offset + size );
		size += xde_double.deserialize( src, ref _value.tz, offset + size );
		size += xde_double.deserialize( src, ref _value.rx, offset + size );
		size += xde_double.deserialize( src, ref _value.ry, offset + size );
		size += xde_double.deserialize( src, ref _value.rz, offset + size );
		size += xde_double.deserialize( src, ref _value.rw, offset + size );

		return size;
	}


	/// <summary>
	/// All seven checks read the same xde_double.fixedSize, so the result equals that property.
	/// When it is true, a list of joint positions is measured by multiplying one element's size.
	/// </summary>
	public static bool fixedSize
	{
		get
		{ 
			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;

			if(! xde_double.fixedSize)
				return false;
			return true;
		}
	}

	/// <summary>
	/// Every field is set from xde_double.default_value.
	/// </summary>
	public static  xde_types.core.generic_joint_position  default_value()
	{
		return new xde_types.core.generic_joint_position() {
			tx = xde_double.default_value(), 
			ty = xde_double.default_value(), 
			tz = xde_double.default_value(), 
			rx = xde_double.default_value(), 
			ry = xde_double.default_value(), 
			rz = xde_double.default_value(), 
			rw = xde_double.default_value()
		};
	}
	/// <summary>
	/// Every field gets its own xde_double.random_value.
	/// </summary>
	public static  xde_types.core.generic_joint_position  random_value()
	{
		return new xde_types.core.generic_joint_position() {
			tx = xde_double.random_value(), 
			ty = xde_double.random_value(), 
			tz = xde_double.random_value(), 
			rx = xde_double.random_value(), 
			ry = xde_double.random_value(), 
			rz = xde_double.random_value(), 
			rw = xde_double.random_value()
		};
	}

	/// <summary>
	/// Writes the 7-field header, then the seven doubles through Registry, in the same order as
	/// serialize.
	/// </summary>
	public void Write (Stream dest,  xde_types.core.generic_joint_position value)
	{
		almedor.serialization.msgpack.xsm_headers.WriteArrayHeader( 7, dest);

		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.tx);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.ty);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.tz);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.rx);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.ry);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.rz);
		almedor.serialization.msgpack.Registry.Write<double>( dest,  value.rw);
	}

	/// <summary>
	/// Reads and drops the field count, then reads the seven doubles back by ref in write order.
	/// </summary>
	public void Read (Stream src, ref  xde_types.core.generic_joint_position value)
	{

		almedor.serialization.msgpack.xsm_headers.ReadArrayHeader (src);  
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.tx );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.ty );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.tz );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.rx );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.ry );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.rz );
		almedor.serialization.msgpack.Registry.Read<double>( src,  ref value.rw );
	}

	public  xde_types.core.generic_joint_position DefaultValue()
	{
		return default_value();
	}
}//end of xde_generic_joint_position class



/// <summary>
/// Holds six doubles: tx, ty, tz, rx, ry and rz. That is one fewer field than
/// generic_joint_position, with no rw. Equality and hashing follow the same per-field rules.
/// </summary>
public class generic_joint_velocity
{
	public double tx;
	public double ty;
	public double tz;
	public double rx;
	public double ry;
	public double rz;

	/// <summary>
	/// Uses double.Equals per field, so NaN matches NaN here. The == operator below uses == on
	/// doubles, where NaN never matches.
	/// </summary>
	public override bool Equals (object value)
	{
		return value is xde_types.core.generic_joint_velocity
				&& tx.Equals(((xde_types.core.generic_joint_velocity)value).tx)
				&& ty.Equals(((xde_types.core.generic_joint_velocity)value).ty)
				&& tz.Equals(((xde_types.core.generic_joint_velocity)value).tz)
				&& rx.Equals(((xde_types.core.generic_joint_velocity)value).rx)
				&& ry.Equals(((xde_types.core.generic_joint_velocity)value).ry)
				&& rz.Equals(((xde_types.core.generic_joint_velocity)value).rz)
		;
	}
	/// <summary>
	/// XOR of the six double hashes. Identical values in two fields cancel out; for example, tx
	/// equal to ty contributes 0.
	/// </summary>
	public override int GetHashCode ()
	{
		int __hash__ = 0; 
		__hash__ ^= this.tx.GetHashCode ();
		__hash__ ^= this.ty.GetHashCode ();
		__hash__ ^= this.tz.GetHashCode ();
		__hash__ ^= this.rx.GetHashCode ();
		__hash__ ^= this.ry.GetHashCode ();
		__hash__ ^= this.rz.GetHashCode ();
			return __hash__;
	}

	/// <summary>
	/// Two nulls are equal and a single null is unequal. Otherwise all six doubles must match under
	/// ==.
	/// </summary>
	public static bool operator== (xde_types.core.generic_joint_velocity left, xde_types.core.generic_joint_velocity right)
	{
		if (object.ReferenceEquals (left, null))
			return object.ReferenceEquals (right, null);

		if (object.ReferenceEquals (right, null))
			return false;


		return true
			&& (left.tx == right.tx)
			&& (left.ty == right.ty)
			&& (left.tz == right.tz)
			&& (left.rx == right.rx)
			&& (left.ry == right.ry)
			&& (left.rz == right.rz)
			;
	}
	public static bool operator!= (xde_types.core.generic_joint_velocity left, xde_types.core.generic_joint_velocity right)
	{
		return !(left == right);
	}
}//end of generic_joint_velocity class

}//end of namespace xde_types.core
