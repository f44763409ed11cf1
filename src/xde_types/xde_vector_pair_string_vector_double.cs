/*
 * Wraps a list of pair_string_vector_double and gives it a serializer. The encoding is an outer
 * array of one element, and that element is the count-prefixed run of pairs. size measures what
 * serialize writes into a byte buffer, and deserialize reads the same layout back and returns the
 * bytes consumed. Write sends the outer header and passes the list to Registry, and Read mirrors
 * it. default_value yields an empty list, and random_value yields a list of three random pairs.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	public class vector_pair_string_vector_double
	{
		public XSMList<pair_string_vector_double> data;
		public override bool Equals (object d)
		{
			return d is vector_pair_string_vector_double && data.SequenceEqual (((vector_pair_string_vector_double)(d)).data)
			;
		}
		/// <summary>
		/// Returns the list's hash unchanged, since 0 XOR any value is that value.
		/// </summary>
		public override int GetHashCode ()
		{
			return 0 ^ data.GetHashCode ()
			;
		}
		public static bool operator == (vector_pair_string_vector_double l, vector_pair_string_vector_double r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.data == r.data
			;
		}
		public static bool operator != (vector_pair_string_vector_double l, vector_pair_string_vector_double r)
		{
			return !(l == r);
		}
	}
	
	public class xde_vector_pair_string_vector_double : ISerializer<vector_pair_string_vector_double>
	{
		/// <summary>
		/// Three pairs give an outer header for 1 and a count header for 3. They then add either 3
		/// times the first pair's size, when pairs are fixed-size, or the sum of three separate
		/// sizes.
		/// </summary>
		public static int size(ref vector_pair_string_vector_double _value)
		{
			int size=0;
			// class/struct vector_pair_string_vector_double
			size+=xsm_headers.headerSize3(1);// array of pair_string_vector_double
			if(_value.data!=null)
			{
				size+= xsm_headers.headerSize3(_value.data.Count);
				if(_value.data.Count>0)
				{
					if(xde_pair_string_vector_double.fixedSize)
					{
						pair_string_vector_double first=_value.data[0];
						size+= _value.data.Count*(xde_pair_string_vector_double.size(ref first));
					}
					else
					for(int i=0; i<_value.data.Count; i++)
					{
						pair_string_vector_double item=_value.data[i];
						size+=xde_pair_string_vector_double.size(ref item);
					}
				}
			}
			return size;
		}
		public static int serialize(byte[] dest,vector_pair_string_vector_double value, int offset )
		{
			int d=0;
			// Serializing class/struct vector_pair_string_vector_double
			d+=xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			d+=xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for(int i=0; i<value.data.Count; i++)
				d+=xde_pair_string_vector_double.serialize(dest,value.data[i], offset+d);
			return d;
		}
		/// <summary>
		/// Decodes into the caller's existing object, so _value must be non-null. d totals the
		/// outer header, the count header and every pair.
		/// </summary>
		public static int deserialize(byte[] src, ref vector_pair_string_vector_double _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct vector_pair_string_vector_double
			int data_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref data_size);
			// Bounds the count by the bytes left after the headers and rejects negatives, before
			// the list is created or resized.
			if(data_size<0 || data_size>src.Length-(offset+d))
				throw new IndexOutOfRangeException("array size exceeds remaining buffer");
			if(_value.data==null) {
				_value.data = new XSMList<pair_string_vector_double>(data_size);
				for(int _seq_i=0;_seq_i<data_size;_seq_i++)
					_value.data[_seq_i]=xde_pair_string_vector_double.default_value();
			} else {
				// When the list is too small, its capacity is raised to data_size and only the
				// slots past the old capacity get default pairs. A large enough list keeps all its
				// objects.
				if(_value.data.Capacity<data_size) {
					int _prv_cap_=_value.data.Capacity;
					_value.data.Capacity=data_size;
					for(int _seq_i=_prv_cap_;_seq_i<data_size;_seq_i++)
						_value.data[_seq_i]=xde_pair_string_vector_double.default_value();
				}
			}
			// Count is set to the decoded size, and each pair is then read straight into its
			// backing Data slot, overwriting that pair's fields.
			_value.data.Count=data_size;
			for(int _seq_i=0;_seq_i<data_size; _seq_i++)
				d+=xde_pair_string_vector_double.deserialize(src, ref _value.data.Data[_seq_i], offset+d);
			return d;
		}
		public void Write(Stream dest, vector_pair_string_vector_double value)
		{
			// Serializing class/struct vector_pair_string_vector_double
			xsm_headers.WriteArrayHeader(1,dest);
			Registry.Write< XSMList<pair_string_vector_double> >(dest, value.data);
		}
		public void Read(Stream src, ref vector_pair_string_vector_double value)
		{
			// Deserializing class/struct vector_pair_string_vector_double
			xsm_headers.ReadArrayHeader(src);
			Registry.Read< XSMList<pair_string_vector_double> >(src, ref value.data);
		}
		public static bool fixedSize { get { return false; } }
		public vector_pair_string_vector_double DefaultValue()
		{
			return default_value();
		}
		public static vector_pair_string_vector_double default_value()
		{
			return new vector_pair_string_vector_double()
			{
			data=new XSMList<pair_string_vector_double>(),
			};
		}
		public static vector_pair_string_vector_double random_value()
		{
			vector_pair_string_vector_double _value=new vector_pair_string_vector_double();
			int data_size=3;
			_value.data = new XSMList<pair_string_vector_double>(data_size);
			for(int _seq_i=0;_seq_i<data_size; _seq_i++)
				_value.data.Add(xde_pair_string_vector_double.random_value());
			return _value;
		}
	}
}
