/*
 * Encodes a family of list-backed container records and a double matrix to a packed byte layout or
 * to a stream, and declares the client component interfaces and integer enums. Each record class
 * holds its data in public fields, and its paired xde_ serializer class offers static size,
 * serialize and deserialize methods over byte arrays, plus instance Write and Read methods over
 * streams. Callers measure with size, allocate, then serialize at an offset; every byte-array call
 * returns the bytes it wrote or read, so the next field starts at offset plus that count. Nested
 * serializers call the element serializer for each item, so xde_vector_vector_vector3f recurses
 * into xde_vector_vector3f and from there into xde_vector3f.
 */
using UnityEngine;
using xde.unity.math;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using almedor.serialization.msgpack;
using xde_mgt_enums;
using xde.client;

namespace xde_types
{
//vector_vector3f serializer /////
public class xde_vector_vector3f :ISerializer<vector_vector3f>
{
	/// <summary>
	/// Adds the outer header for the one-field record, then, when the list is not null, the header
	/// for its element count plus the element sizes. When the element serializer reports fixedSize,
	/// the first element's size is multiplied by the count; otherwise each element is measured.
	/// Example: three positions with a fixed element size s give headerSize3(1) + headerSize3(3) +
	/// 3*s.
	/// </summary>
	public static int size(ref vector_vector3f _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(1);
		// A null list adds nothing beyond the outer header.
		if(_value.positions != null)
		{
			size += xsm_headers.headerSize3(_value.positions.Count);
			if(_value.positions.Count>0)
			{
				if(xde_vector3f.fixedSize)
				{
					// The element is copied to a local because size takes it by ref. Measuring
					// only index 0 holds only while every element encodes to the same length,
					// which is what fixedSize asserts.
					var dummyValue = _value.positions[0];
					size+= _value.positions.Count * xde_vector3f.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.positions.Count;i++)
					{
						var __dummyValue = _value.positions[i];
						size += xde_vector3f.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	/// <summary>
	/// Writes the layout that size measures: an array header of 1 for the single field, an array
	/// header with the element count, then each element in order. cpt accumulates the bytes
	/// written, and each child gets offset+cpt so it starts right after the previous one. dest must
	/// have room for size() bytes past offset, and positions must be non-null because Count is read
	/// directly.
	/// </summary>
	public static int serialize(byte[] dest, vector_vector3f value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,1,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.positions.Count,offset+cpt);
		for (int i=0;i<value.positions.Count;i++)
		{
			cpt+= xde_vector3f.serialize(dest, value.positions[i],offset+cpt);
		}
		return cpt;
	}

	/// <summary>
	/// Reads the serialize layout starting at offset and returns the bytes consumed. An existing
	/// list is reused when its capacity already fits the incoming count, so repeated decodes into
	/// the same object avoid reallocating; capacity only ever grows here.
	/// </summary>
	public static int deserialize(byte[] src, ref vector_vector3f  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		// The outer field-count header is consumed so the cursor moves past it.
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		int positionsSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref positionsSize);
		if(_value.positions ==null)
		{
			// With no list present, one is created with capacity for the incoming count, and each
			// slot gets a default element before decoding.
			_value.positions=new XSMList<UnityEngine.Vector3>(positionsSize);
			for(int i=0;i<positionsSize;i++)
			{
				_value.positions[i] = xde_vector3f.default_value();
			}
		}
		else if(_value.positions.Capacity < positionsSize)
		{
			// Only slots from the old capacity up to the new count are seeded with defaults; lower
			// slots keep their old contents until the decode loop overwrites them. Example:
			// capacity 2 and an incoming count of 5 seed slots 2, 3 and 4.
			int old_cap= _value.positions.Capacity;
			_value.positions.Capacity=positionsSize;
			for(int i=old_cap;i<positionsSize;i++)
			{
				_value.positions[i] = xde_vector3f.default_value();
			}
		}
		// Count is set to the wire count before the loop, so a shorter incoming list lowers Count
		// while leaving capacity unchanged.
		_value.positions.Count=positionsSize;
		for(int i=0;i<positionsSize;i++)
		{
			// Elements are decoded by ref into the backing Data array, so each one is written in
			// place rather than into a copy.
			cpt+= xde_vector3f.deserialize(src, ref _value.positions.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, vector_vector3f  value)
	{
		// Stream form of serialize: a one-field header followed by the list, whose encoding
		// Registry selects from the list type.
		xsm_headers.WriteArrayHeader(1,dest);
		Registry.Write<XSMList<UnityEngine.Vector3>> (dest, value.positions);
	}
	public void Read(Stream src, ref vector_vector3f  value)
	{
		// Read must consume the header and the fields in the order Write produced them.
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<XSMList<UnityEngine.Vector3>> (src,ref value.positions);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			// Not fixed because the encoded length depends on the element count, so parent size
			// methods measure each instance separately.
			return false;
		}

	}

	public vector_vector3f DefaultValue()
	{
		return default_value();
	}

	/// <summary>
	/// The list starts empty rather than null, so serialize, which reads Count without a null
	/// check, can encode a default value.
	/// </summary>
	public static vector_vector3f  default_value()
	{
		return new vector_vector3f()
		{
	positions= new XSMList<UnityEngine.Vector3>(),
//Default vector_vector3f initialisation
		};

	}
	/// <summary>
	/// Always builds exactly three elements, each from the element serializer's random_value.
	/// </summary>
	public static vector_vector3f  random_value()
	{
		vector_vector3f _value = new vector_vector3f();
		int size = 3;
		_value.positions = new XSMList<UnityEngine.Vector3>(size);
	for(int i=0;i<size;i++)
	{
		_value.positions.Add (xde_vector3f.random_value());
	}

		return _value;
	}

}//vector_vector_vector3f class
/// <summary>
/// List of vector_vector3f records in data. Equals compares the two lists element by element with
/// SequenceEqual, which relies on vector_vector3f equality for each item.
/// </summary>
public class vector_vector_vector3f
{
public XSMList<vector_vector3f> data;

public override bool Equals(object o)
{
	return o is vector_vector_vector3f && 
		this.data.SequenceEqual( ((vector_vector_vector3f)o).data)
		;
}

public override int GetHashCode()
{
	return 0
		^ data.GetHashCode()
 ;
}
/// <summary>
/// Two null references compare equal and a single null compares unequal. When both are present, the
/// result comes from comparing the two data references as objects.
/// </summary>
public static bool operator ==( vector_vector_vector3f l, vector_vector_vector3f r)
{
	if (l as object == null)
	{
		return (r as object) == null;
	}
	else if ((r as object) == null)
	{
		return false;
	}
	else
	{
		return (object) l.data == (object)r.data;
	}

}
public static bool operator !=( vector_vector_vector3f l, vector_vector_vector3f r)
{
	return !(l == r);
}
}

//vector_vector_vector3f serializer /////
public class xde_vector_vector_vector3f :ISerializer<vector_vector_vector3f>
{
	/// <summary>
	/// Same measurement one level up. Because xde_vector_vector3f.fixedSize returns false, the
	/// multiply branch is never taken, and each inner record is measured on its own. Example: inner
	/// lists of 3 and 0 positions add headerSize3(2) plus both inner sizes.
	/// </summary>
	public static int size(ref vector_vector_vector3f _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(1);
		if(_value.data != null)
		{
			size += xsm_headers.headerSize3(_value.data.Count);
			if(_value.data.Count>0)
			{
				if(xde_vector_vector3f.fixedSize)
				{
					var dummyValue = _value.data[0];
					size+= _value.data.Count * xde_vector_vector3f.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.data.Count;i++)
					{
						var __dummyValue = _value.data[i];
						size += xde_vector_vector3f.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	/// <summary>
	/// Each inner record goes through xde_vector_vector3f.serialize, which emits its own one-field
	/// and count headers, so the headers nest inside this list.
	/// </summary>
	public static int serialize(byte[] dest, vector_vector_vector3f value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,1,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.data.Count,offset+cpt);
		for (int i=0;i<value.data.Count;i++)
		{
			cpt+= xde_vector_vector3f.serialize(dest, value.data[i],offset+cpt);
		}
		return cpt;
	}

	/// <summary>
	/// Decoding into an existing inner record passes that record by ref to
	/// xde_vector_vector3f.deserialize, so its positions list is reused at the inner level too.
	/// </summary>
	public static int deserialize(byte[] src, ref vector_vector_vector3f  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		int dataSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref dataSize);
		if(_value.data ==null)
		{
			_value.data=new XSMList<vector_vector3f>(dataSize);
			for(int i=0;i<dataSize;i++)
			{
				// default_value builds a new record with its own empty list on each call, so no
				// two slots share a list.
				_value.data[i] = xde_vector_vector3f.default_value();
			}
		}
		else if(_value.data.Capacity < dataSize)
		{
			int old_cap= _value.data.Capacity;
			_value.data.Capacity=dataSize;
			for(int i=old_cap;i<dataSize;i++)
			{
				_value.data[i] = xde_vector_vector3f.default_value();
			}
		}
		_value.data.Count=dataSize;
		for(int i=0;i<dataSize;i++)
		{
			cpt+= xde_vector_vector3f.deserialize(src, ref _value.data.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, vector_vector_vector3f  value)
	{
		xsm_headers.WriteArrayHeader(1,dest);
		// Registry picks the codec for the nested list type, so element encoding follows whatever
		// is registered for vector_vector3f.
		Registry.Write<XSMList<vector_vector3f>> (dest, value.data);
	}
	public void Read(Stream src, ref vector_vector_vector3f  value)
	{
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<XSMList<vector_vector3f>> (src,ref value.data);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			return false;
		}

	}

	public vector_vector_vector3f DefaultValue()
	{
		return default_value();
	}

	public static vector_vector_vector3f  default_value()
	{
		return new vector_vector_vector3f()
		{
	data= new XSMList<vector_vector3f>(),
//Default vector_vector_vector3f initialisation
		};

	}
	public static vector_vector_vector3f  random_value()
	{
		vector_vector_vector3f _value = new vector_vector_vector3f();
		int size = 3;
		_value.data = new XSMList<vector_vector3f>(size);
	for(int i=0;i<size;i++)
	{
		// Each of the three inner records carries three random vectors of its own.
		_value.data.Add (xde_vector_vector3f.random_value());
	}

		return _value;
	}

}//matrix_double class
/// <summary>
/// Matrix of doubles stored as rows, cols and a flat data list. The code here does not tie data's
/// length to rows times cols. Equals compares both dimensions and then the data element by element.
/// </summary>
public class matrix_double
{
public int rows;
public int cols;
public XSMList<double> data;

public override bool Equals(object o)
{
	return o is matrix_double && 
		this.rows.Equals(((matrix_double)o).rows) &&
		this.cols.Equals(((matrix_double)o).cols) &&
		this.data.SequenceEqual( ((matrix_double)o).data)
		;
}

public override int GetHashCode()
{
	return 0
		^ rows.GetHashCode()
		^ cols.GetHashCode()
		^ data.GetHashCode()
 ;
}
public static bool operator ==( matrix_double l, matrix_double r)
{
	if (l as object == null)
	{
		return (r as object) == null;
	}
	else if ((r as object) == null)
	{
		return false;
	}
	else
	{
		// With both sides present, the dimensions are compared by value and data by reference.
		return true
		&& l.rows == r.rows
		&& l.cols == r.cols
		&& (object) l.data == (object)r.data;
	}

}
public static bool operator !=( matrix_double l, matrix_double r)
{
	return !(l == r);
}
}

//matrix_double serializer /////
public class xde_matrix_double :ISerializer<matrix_double>
{
	/// <summary>
	/// Measures a three-field record: the outer header for 3 fields, both integer dimensions, then
	/// the data header and elements. Example: a 2×2 matrix with four doubles gives headerSize3(3) +
	/// size(rows) + size(cols) + headerSize3(4) + 4 × size(data[0]) when xde_double reports
	/// fixedSize.
	/// </summary>
	public static int size(ref matrix_double _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(3);
		// xde_int.size takes the field itself by ref, so no local copy is needed for the
		// dimensions.
		size += xde_int.size(ref _value.rows);
		size += xde_int.size(ref _value.cols);
		if(_value.data != null)
		{
			size += xsm_headers.headerSize3(_value.data.Count);
			if(_value.data.Count>0)
			{
				if(xde_double.fixedSize)
				{
					var dummyValue = _value.data[0];
					size+= _value.data.Count * xde_double.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.data.Count;i++)
					{
						var __dummyValue = _value.data[i];
						size += xde_double.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	/// <summary>
	/// The wire order is rows, cols, then data; deserialize, Write and Read all depend on this same
	/// order.
	/// </summary>
	public static int serialize(byte[] dest, matrix_double value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,3,offset+cpt);
		cpt+= xde_int.serialize(dest, value.rows,offset+cpt);
		cpt+= xde_int.serialize(dest, value.cols,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.data.Count,offset+cpt);
		for (int i=0;i<value.data.Count;i++)
		{
			cpt+= xde_double.serialize(dest, value.data[i],offset+cpt);
		}
		return cpt;
	}

	public static int deserialize(byte[] src, ref matrix_double  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		// The dimensions are decoded before the data header, matching the order serialize writes
		// them.
		cpt+= xde_int.deserialize(src, ref _value.rows,offset+cpt);
		cpt+= xde_int.deserialize(src, ref _value.cols,offset+cpt);
		int dataSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref dataSize);
		if(_value.data ==null)
		{
			_value.data=new XSMList<double>(dataSize);
			for(int i=0;i<dataSize;i++)
			{
				_value.data[i] = xde_double.default_value();
			}
		}
		else if(_value.data.Capacity < dataSize)
		{
			int old_cap= _value.data.Capacity;
			_value.data.Capacity=dataSize;
			for(int i=old_cap;i<dataSize;i++)
			{
				_value.data[i] = xde_double.default_value();
			}
		}
		// data is resized to the encoded element count alone; rows and cols play no part in it.
		_value.data.Count=dataSize;
		for(int i=0;i<dataSize;i++)
		{
			cpt+= xde_double.deserialize(src, ref _value.data.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, matrix_double  value)
	{
		// Header count 3 matches the three Registry writes that follow.
		xsm_headers.WriteArrayHeader(3,dest);
		Registry.Write<int> (dest, value.rows);
		Registry.Write<int> (dest, value.cols);
		Registry.Write<XSMList<double>> (dest, value.data);
	}
	public void Read(Stream src, ref matrix_double  value)
	{
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<int> (src,ref value.rows);
		Registry.Read<int> (src,ref value.cols);
		Registry.Read<XSMList<double>> (src,ref value.data);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			return false;
		}

	}

	public matrix_double DefaultValue()
	{
		return default_value();
	}

	public static matrix_double  default_value()
	{
		// The dimensions take xde_int's default, and data starts empty but non-null.
		return new matrix_double()
		{
	rows= xde_int.default_value(),
	cols= xde_int.default_value(),
	data= new XSMList<double>(),
//Default matrix_double initialisation
		};

	}
	public static matrix_double  random_value()
	{
		matrix_double _value = new matrix_double();
	// rows and cols are drawn independently of the three random data entries, so they need not
	// describe the data's shape.
	_value.rows = xde_int.random_value();
	_value.cols = xde_int.random_value();
		int size = 3;
		_value.data = new XSMList<double>(size);
	for(int i=0;i<size;i++)
	{
		_value.data.Add (xde_double.random_value());
	}

		return _value;
	}

}//vector_displacementd class
/// <summary>
/// List of Displacementd values in positions, compared element by element in Equals.
/// </summary>
public class vector_displacementd
{
public XSMList<xde.unity.math.Displacementd> positions;

public override bool Equals(object o)
{
	return o is vector_displacementd && 
		this.positions.SequenceEqual( ((vector_displacementd)o).positions)
		;
}

public override int GetHashCode()
{
	return 0
		^ positions.GetHashCode()
 ;
}
public static bool operator ==( vector_displacementd l, vector_displacementd r)
{
	if (l as object == null)
	{
		return (r as object) == null;
	}
	else if ((r as object) == null)
	{
		return false;
	}
	else
	{
		return (object) l.positions == (object)r.positions;
	}

}
public static bool operator !=( vector_displacementd l, vector_displacementd r)
{
	return !(l == r);
}
}

//vector_displacementd serializer /////
public class xde_vector_displacementd :ISerializer<vector_displacementd>
{
	/// <summary>
	/// Measures like the other list records, giving each element to xde_displacementd. The multiply
	/// shortcut applies only if that codec reports fixedSize.
	/// </summary>
	public static int size(ref vector_displacementd _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(1);
		if(_value.positions != null)
		{
			size += xsm_headers.headerSize3(_value.positions.Count);
			if(_value.positions.Count>0)
			{
				if(xde_displacementd.fixedSize)
				{
					var dummyValue = _value.positions[0];
					size+= _value.positions.Count * xde_displacementd.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.positions.Count;i++)
					{
						var __dummyValue = _value.positions[i];
						size += xde_displacementd.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	/// <summary>
	/// Same two-header layout, with each Displacementd encoded by xde_displacementd.
	/// </summary>
	public static int serialize(byte[] dest, vector_displacementd value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,1,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.positions.Count,offset+cpt);
		for (int i=0;i<value.positions.Count;i++)
		{
			cpt+= xde_displacementd.serialize(dest, value.positions[i],offset+cpt);
		}
		return cpt;
	}

	/// <summary>
	/// Reuses positions when its capacity allows. New slots are seeded with
	/// xde_displacementd.default_value before the loop decodes over them in place.
	/// </summary>
	public static int deserialize(byte[] src, ref vector_displacementd  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		int positionsSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref positionsSize);
		if(_value.positions ==null)
		{
			_value.positions=new XSMList<Displacementd>(positionsSize);
			for(int i=0;i<positionsSize;i++)
			{
				_value.positions[i] = xde_displacementd.default_value();
			}
		}
		else if(_value.positions.Capacity < positionsSize)
		{
			int old_cap= _value.positions.Capacity;
			_value.positions.Capacity=positionsSize;
			for(int i=old_cap;i<positionsSize;i++)
			{
				_value.positions[i] = xde_displacementd.default_value();
			}
		}
		_value.positions.Count=positionsSize;
		for(int i=0;i<positionsSize;i++)
		{
			cpt+= xde_displacementd.deserialize(src, ref _value.positions.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, vector_displacementd  value)
	{
		xsm_headers.WriteArrayHeader(1,dest);
		// Registry resolves the codec for XSMList<Displacementd>, which sets how the stream form
		// encodes each element.
		Registry.Write<XSMList<Displacementd>> (dest, value.positions);
	}
	public void Read(Stream src, ref vector_displacementd  value)
	{
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<XSMList<Displacementd>> (src,ref value.positions);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			return false;
		}

	}

	public vector_displacementd DefaultValue()
	{
		return default_value();
	}

	public static vector_displacementd  default_value()
	{
		return new vector_displacementd()
		{
	positions= new XSMList<xde.unity.math.Displacementd>(),
//Default vector_displacementd initialisation
		};

	}
	public static vector_displacementd  random_value()
	{
		vector_displacementd _value = new vector_displacementd();
		int size = 3;
		_value.positions = new XSMList<Displacementd>(size);
	for(int i=0;i<size;i++)
	{
		_value.positions.Add (xde_displacementd.random_value());
	}

		return _value;
	}

}//vector_displacementf class
/// <summary>
/// Single-precision counterpart holding Displacement values. Its serializer mirrors the
/// Displacementd one, with xde_displacementf as the element codec.
/// </summary>
public class vector_displacementf
{
public XSMList<xde.unity.math.Displacement> positions;

public override bool Equals(object o)
{
	return o is vector_displacementf && 
		this.positions.SequenceEqual( ((vector_displacementf)o).positions)
		;
}

public override int GetHashCode()
{
	return 0
		^ positions.GetHashCode()
 ;
}
public static bool operator ==( vector_displacementf l, vector_displacementf r)
{
	if (l as object == null)
	{
		return (r as object) == null;
	}
	else if ((r as object) == null)
	{
		return false;
	}
	else
	{
		return (object) l.positions == (object)r.positions;
	}

}
public static bool operator !=( vector_displacementf l, vector_displacementf r)
{
	return !(l == r);
}
}

//vector_displacementf serializer /////
public class xde_vector_displacementf :ISerializer<vector_displacementf>
{
	/// <summary>
	/// Header sizes plus element sizes, with xde_displacementf.fixedSize deciding between the
	/// multiply shortcut and the per-element sum.
	/// </summary>
	public static int size(ref vector_displacementf _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(1);
		if(_value.positions != null)
		{
			size += xsm_headers.headerSize3(_value.positions.Count);
			if(_value.positions.Count>0)
			{
				if(xde_displacementf.fixedSize)
				{
					var dummyValue = _value.positions[0];
					size+= _value.positions.Count * xde_displacementf.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.positions.Count;i++)
					{
						var __dummyValue = _value.positions[i];
						size += xde_displacementf.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	public static int serialize(byte[] dest, vector_displacementf value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,1,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.positions.Count,offset+cpt);
		for (int i=0;i<value.positions.Count;i++)
		{
			cpt+= xde_displacementf.serialize(dest, value.positions[i],offset+cpt);
		}
		return cpt;
	}

	/// <summary>
	/// Same in-place reuse as the other list decoders. The element type here is Displacement,
	/// decoded by xde_displacementf.
	/// </summary>
	public static int deserialize(byte[] src, ref vector_displacementf  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		int positionsSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref positionsSize);
		if(_value.positions ==null)
		{
			_value.positions=new XSMList<Displacement>(positionsSize);
			for(int i=0;i<positionsSize;i++)
			{
				_value.positions[i] = xde_displacementf.default_value();
			}
		}
		else if(_value.positions.Capacity < positionsSize)
		{
			int old_cap= _value.positions.Capacity;
			_value.positions.Capacity=positionsSize;
			for(int i=old_cap;i<positionsSize;i++)
			{
				_value.positions[i] = xde_displacementf.default_value();
			}
		}
		_value.positions.Count=positionsSize;
		for(int i=0;i<positionsSize;i++)
		{
			cpt+= xde_displacementf.deserialize(src, ref _value.positions.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, vector_displacementf  value)
	{
		xsm_headers.WriteArrayHeader(1,dest);
		// Write and Read both go through Registry with the same list type, so the stream form
		// stays symmetric.
		Registry.Write<XSMList<Displacement>> (dest, value.positions);
	}
	public void Read(Stream src, ref vector_displacementf  value)
	{
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<XSMList<Displacement>> (src,ref value.positions);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			return false;
		}

	}

	public vector_displacementf DefaultValue()
	{
		return default_value();
	}

	public static vector_displacementf  default_value()
	{
		return new vector_displacementf()
		{
	positions= new XSMList<xde.unity.math.Displacement>(),
//Default vector_displacementf initialisation
		};

	}
	public static vector_displacementf  random_value()
	{
		vector_displacementf _value = new vector_displacementf();
		int size = 3;
		_value.positions = new XSMList<Displacement>(size);
	for(int i=0;i<size;i++)
	{
		_value.positions.Add (xde_displacementf.random_value());
	}

		return _value;
	}

}//vector_twistd class
/// <summary>
/// Holds Twist values in a list named velocities; the field name is the only one that differs from
/// the other single-list records.
/// </summary>
public class vector_twistd
{
public XSMList<xde.unity.math.Twist> velocities;

public override bool Equals(object o)
{
	return o is vector_twistd && 
		this.velocities.SequenceEqual( ((vector_twistd)o).velocities)
		;
}

public override int GetHashCode()
{
	return 0
		^ velocities.GetHashCode()
 ;
}
public static bool operator ==( vector_twistd l, vector_twistd r)
{
	if (l as object == null)
	{
		return (r as object) == null;
	}
	else if ((r as object) == null)
	{
		return false;
	}
	else
	{
		return (object) l.velocities == (object)r.velocities;
	}

}
public static bool operator !=( vector_twistd l, vector_twistd r)
{
	return !(l == r);
}
}

//vector_twistd serializer /////
public class xde_vector_twistd :ISerializer<vector_twistd>
{
	/// <summary>
	/// The count header uses velocities.Count; a null list contributes only the outer one-field
	/// header.
	/// </summary>
	public static int size(ref vector_twistd _value)
	{
		int size = 0;
		size += xsm_headers.headerSize3(1);
		if(_value.velocities != null)
		{
			size += xsm_headers.headerSize3(_value.velocities.Count);
			if(_value.velocities.Count>0)
			{
				if(xde_twistd.fixedSize)
				{
					var dummyValue = _value.velocities[0];
					size+= _value.velocities.Count * xde_twistd.size(ref dummyValue);
				}
				else
				{
					for(int i=0;i<_value.velocities.Count;i++)
					{
						var __dummyValue = _value.velocities[i];
						size += xde_twistd.size(ref __dummyValue);
					}

				}

			}
		}
		return size;
	}

	/// <summary>
	/// Writes the one-field header, the count, and then each Twist through xde_twistd.serialize,
	/// advancing by the returned byte count.
	/// </summary>
	public static int serialize(byte[] dest, vector_twistd value,int offset)
	{
		int cpt =0;
		cpt += xsm_headers.serializeArrayHeader(dest,1,offset+cpt);
		cpt += xsm_headers.serializeArrayHeader(dest,value.velocities.Count,offset+cpt);
		for (int i=0;i<value.velocities.Count;i++)
		{
			cpt+= xde_twistd.serialize(dest, value.velocities[i],offset+cpt);
		}
		return cpt;
	}

	/// <summary>
	/// Decodes the count, grows or creates velocities as needed, and decodes each Twist by ref into
	/// the backing array.
	/// </summary>
	public static int deserialize(byte[] src, ref vector_twistd  _value,int offset)
	{
		int cpt =0;
		int arraySize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref arraySize);
		int velocitiesSize=0;
		cpt+= xsm_headers.deserializeArrayHeader(src,offset+cpt, ref velocitiesSize);
		if(_value.velocities ==null)
		{
			_value.velocities=new XSMList<Twist>(velocitiesSize);
			for(int i=0;i<velocitiesSize;i++)
			{
				_value.velocities[i] = xde_twistd.default_value();
			}
		}
		else if(_value.velocities.Capacity < velocitiesSize)
		{
			int old_cap= _value.velocities.Capacity;
			_value.velocities.Capacity=velocitiesSize;
			for(int i=old_cap;i<velocitiesSize;i++)
			{
				_value.velocities[i] = xde_twistd.default_value();
			}
		}
		_value.velocities.Count=velocitiesSize;
		for(int i=0;i<velocitiesSize;i++)
		{
			cpt+= xde_twistd.deserialize(src, ref _value.velocities.Data[i],offset+cpt);
		}
		return cpt;
	}
	//end fields deserialization
	public void Write(Stream dest, vector_twistd  value)
	{
		xsm_headers.WriteArrayHeader(1,dest);
		Registry.Write<XSMList<Twist>> (dest, value.velocities);
	}
	public void Read(Stream src, ref vector_twistd  value)
	{
		xsm_headers.ReadArrayHeader(src);
		Registry.Read<XSMList<Twist>> (src,ref value.velocities);
	}

	//end fields deserialization
	public static bool  fixedSize
	{
		get
		{
			return false;
		}

	}

	public vector_twistd DefaultValue()
	{
		return default_value();
	}

	public static vector_twistd  default_value()
	{
		return new vector_twistd()
		{
	velocities= new XSMList<xde.unity.math.Twist>(),
//Default vector_twistd initialisation
		};

	}
	/// <summary>
	/// Three random twists from xde_twistd.random_value.
	/// </summary>
	public static vector_twistd  random_value()
	{
		vector_twistd _value = new vector_twistd();
		int size = 3;
		_value.velocities = new XSMList<Twist>(size);
	for(int i=0;i<size;i++)
	{
		_value.velocities.Add (xde_twistd.random_value());
	}

		return _value;
	}

}}

namespace xde.client
{
/// <summary>
/// Contract for a client-side component: a 64-bit id, a settable client id, a type string, and
/// byte-array size, serialize and deserialize hooks that take an offset like the serializers above.
/// update_state also reads from a buffer at an offset and returns an Int32, and FillComponentData
/// takes a component_data record.
/// </summary>
public interface IClientComponent
{
	Int64 getId();
	int getClientId();
	void setClientId(int id);
	string getType();
	void setup_references();
	Int32 update_state(byte[] buffer, int offset);
	/// <summary>
	/// Sub-components are returned as the same interface, so a caller can walk nested components
	/// recursively.
	/// </summary>
	List<IClientComponent> getSubComponents();
	Int32 size();
	Int32 serialize(byte[] dest, int offset);
	Int32 deserialize(byte[] src, int offset);
	void FillComponentData(xde_types.component_data component_data);
	bool Published { get; set; }
}
public interface IModuleFactory
{
	/// <summary>
	/// Builds a component from a type string, the owning XdeClient and a 64-bit id, the same id
	/// type that getId returns.
	/// </summary>
	IClientComponent createComponent(string type, XdeClient client, Int64 id);
}
public interface IPluginFactory
{
	/// <summary>
	/// Each plugin exposes a name and is handed the list of module factories through loadFactories.
	/// </summary>
	string name { get; }
	void loadFactories(List<IModuleFactory> factories);
}
}
namespace xde_mgt_enums
{
/** !
* Server command types.
*
* enums of all of the supported commands supported by the server.
*/
public enum server_commands : int {REGISTER_COMPONENTS, GET_TRIMESH, GET_LOGS_LABELS, HAS_PROPERTY, DUMP, SET_PUBLISH_COMPRESSION_LEVEL, CLEAR_BODIES_PERSISTENCES, CLEAR_SCENE, COMPONENTS_REGISTERED, GET_SERVER_SCENE, DUMP_MESHES_TO_OBJ, UNLOCK_PHYSIC, SET_SERVER_PERIOD_MS, CLEAR_SCENE_PERSISTENCES, LOAD_COMPONENTS, PAUSE_SIMULATION, RESUME_SIMULATION, BROWSE_PERSISTENCES, AUTHENTICATE, SET_VERBOSE, GET_LAST_ERRORS, GET_PERSISTENCE_MODE, ENABLE_SCHEDULING, UPDATE_TRIMESH, CLEAR_TRIMESHES, CREATE_COMPONENTS, QUIT, SET_PUBLISH_PERIOD_MS, GET_TRIMESH_INFO, GET_SERVER_BUILD_NUMBER, CLEAR_PERSISTENCES, SET_PROPERTY, START_SIMULATION, GET_PROPERTY, SEND_SCENE, LOCK_PHYSIC, STOP_SIMULATION, UNREGISTER_COMPONENTS, SET_PERSISTENCE_MODE, STEP_SIMULATION, SAVE_COMPONENTS, CONFIGURE_COMPONENTS, CREATE_TRIMESH }
}
namespace xde_types
{
/// <summary>
/// Values follow declaration order from 0, so art_body is 0 and art_hand is 3. Inserting or
/// reordering members changes the integers that any stored or transmitted value maps to.
/// </summary>
public enum art_device : int { art_body, art_model_body, art_flystick, art_hand }
/// <summary>
/// k4a_jointmax takes the value 32, one past k4a_earright at 31 and equal to the number of members
/// before it.
/// </summary>
public enum k4a_joints : int { k4a_pelvis, k4a_spinenaval, k4a_spinechest, k4a_neck, k4a_clavicleleft, k4a_shoulderleft, k4a_elbowleft, k4a_wristleft, k4a_handleft, k4a_handtipleft, k4a_thumbleft, k4a_clavicleright, k4a_shoulderright, k4a_elbowright, k4a_wristright, k4a_handright, k4a_handtipright, k4a_thumbright, k4a_hipleft, k4a_kneeleft, k4a_ankleleft, k4a_footleft, k4a_hipright, k4a_kneeright, k4a_ankleright, k4a_footright, k4a_head, k4a_nose, k4a_eyeleft, k4a_earleft, k4a_eyeright, k4a_earright, k4a_jointmax }
/// <summary>
/// kinect_jointmax takes the value 25, the number of members declared before it.
/// </summary>
public enum kinect_joints : int { kinect_spinebase, kinect_spinemid, kinect_neck, kinect_head, kinect_shoulderleft, kinect_elbowleft, kinect_wristleft, kinect_handleft, kinect_shoulderright, kinect_elbowright, kinect_wristright, kinect_handright, kinect_hipleft, kinect_kneeleft, kinect_ankleleft, kinect_footleft, kinect_hipright, kinect_kneeright, kinect_ankleright, kinect_footright, kinect_spineshoulder, kinect_handtipleft, kinect_thumbleft, kinect_handtipright, kinect_thumbright, kinect_jointmax }
/// <summary>
/// After wrist 0 and palm 1, each finger has four consecutive values: thumb 2 to 5, index 6 to 9,
/// middle 10 to 13, annular 14 to 17 and little 18 to 21. leap_elbow is 22 and leap_bones_max is
/// 23.
/// </summary>
public enum leap_bones : int { leap_wrist, leap_palm, leap_thumb_metacarp, leap_thumb_proximal, leap_thumb_intermediate, leap_thumb_distal, leap_index_metacarp, leap_index_proximal, leap_index_intermediate, leap_index_distal, leap_middle_metacarp, leap_middle_proximal, leap_middle_intermediate, leap_middle_distal, leap_annular_metacarp, leap_annular_proximal, leap_annular_intermediate, leap_annular_distal, leap_little_metacarp, leap_little_proximal, leap_little_intermediate, leap_little_distal, leap_elbow, leap_bones_max }
/// <summary>
/// leap_righthand is 0 and leap_lefthand is 1.
/// </summary>
public enum leap_hands : int { leap_righthand, leap_lefthand }
/// <summary>
/// The lowercase names take values 0 to 6 in order, from finish 0 to clear 6.
/// </summary>
public enum lvc_command : int { finish, subscribe, connect, set_buffer, subscribe_buffered, get_topic_version, clear,
	/// <summary>
	/// The uppercase names are aliases with the same values, for example SET_BUFFERED equals
	/// set_buffer at 3. Two names share each value, so converting a value back to a name may yield
	/// either of them.
	/// </summary>
	FINISH = finish, SUBSCRIBE = subscribe, CONNECT = connect, SET_BUFFERED = set_buffer, SUBSCRIBE_BUF = subscribe_buffered, GET_VERSION = get_topic_version, CLEAR_TOPIC = clear }
/// <summary>
/// hmd is 0 and tracker_role is 4.
/// </summary>
public enum openvr_device : int { hmd, right_controller, left_controller, tracker_id, tracker_role }
/// <summary>
/// unknown is the last member, at 12.
/// </summary>
public enum openvr_role : int { right_foot, left_foot, right_shoulder, left_shoulder, right_elbow, left_elbow, right_knee, left_knee, waist, chest, camera, keyboard, unknown }
/// <summary>
/// no_input_recording is 0, so a zero-initialized field reads as that mode.
/// </summary>
public enum record_mode : int { no_input_recording, record_inputs, replay_inputs, replay_positions }
/// <summary>
/// failure is 0, so an unset or zero-initialized status reads as failure rather than success.
/// </summary>
public enum request_status : int { failure, success, in_progress }
/// <summary>
/// command is 0 and operation is 1.
/// </summary>
public enum request_type : int { command, operation }
/// <summary>
/// flux 0, energy 1, gray 2.
/// </summary>
public enum response_type : int { flux, energy, gray }
}
