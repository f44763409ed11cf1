/*
 * Wraps a list of pose-and-twist pairs and serializes it as a one-element array whose single
 * element is a count-prefixed array of pairs. size predicts the byte length, and serialize writes
 * each pair through xde_pair_Displacementd_Twistd after the two headers. deserialize reads the
 * headers, checks the count against the remaining buffer, prepares the list and decodes each pair
 * in place. Write and Read send the same outer header and pass the whole list to Registry. An
 * existing list in data is reused by deserialize, so its capacity only grows.
 */
using System;
using System.Linq;
using almedor.serialization.msgpack;
using System.IO;

namespace xde_types
{
	public class vector_pair_Displacementd_Twistd
	{
		public XSMList<pair_Displacementd_Twistd> data;
		public override bool Equals (object d)
		{
			return d is vector_pair_Displacementd_Twistd && data.SequenceEqual (((vector_pair_Displacementd_Twistd)(d)).data)
			;
		}
		public override int GetHashCode ()
		{
			return 0 ^ data.GetHashCode ()
			;
		}
		public static bool operator == (vector_pair_Displacementd_Twistd l, vector_pair_Displacementd_Twistd r)
		{
			if ((object)l == null) return (object)r == null;
			if ((object)r == null) return false;
			return true && l.data == r.data
			;
		}
		public static bool operator != (vector_pair_Displacementd_Twistd l, vector_pair_Displacementd_Twistd r)
		{
			return !(l == r);
		}
	}
	
	public class xde_vector_pair_Displacementd_Twistd : ISerializer<vector_pair_Displacementd_Twistd>
	{
		/// <summary>
		/// A null data contributes only the outer header. When pairs are fixed-size, the first
		/// element's size is multiplied by Count: three pairs of 50 bytes each add 150 after the
		/// count header. Otherwise each pair is measured.
		/// </summary>
		public static int size(ref vector_pair_Displacementd_Twistd _value)
		{
			int size=0;
			// class/struct vector_pair_Displacementd_Twistd
			size+=xsm_headers.headerSize3(1);// array of pair_Displacementd_Twistd
			if(_value.data!=null)
			{
				size+= xsm_headers.headerSize3(_value.data.Count);
				if(_value.data.Count>0)
				{
					if(xde_pair_Displacementd_Twistd.fixedSize)
					{
						pair_Displacementd_Twistd first=_value.data[0];
						size+= _value.data.Count*(xde_pair_Displacementd_Twistd.size(ref first));
					}
					else
					for(int i=0; i<_value.data.Count; i++)
					{
						pair_Displacementd_Twistd item=_value.data[i];
						size+=xde_pair_Displacementd_Twistd.size(ref item);
					}
				}
			}
			return size;
		}
		/// <summary>
		/// data must not be null here, since its Count is read directly. Each pair is written right
		/// after the previous one by adding its byte count to d.
		/// </summary>
		public static int serialize(byte[] dest,vector_pair_Displacementd_Twistd value, int offset )
		{
			int d=0;
			// Serializing class/struct vector_pair_Displacementd_Twistd
			d+=xsm_headers.serializeArrayHeader(dest, 1, offset+d);
			d+=xsm_headers.serializeArrayHeader(dest, value.data.Count, offset+d);
			for(int i=0; i<value.data.Count; i++)
				d+=xde_pair_Displacementd_Twistd.serialize(dest,value.data[i], offset+d);
			return d;
		}
		public static int deserialize(byte[] src, ref vector_pair_Displacementd_Twistd _value, int offset)
		{
			int d=0;
			int array_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref array_size);
			// Deserializing class/struct vector_pair_Displacementd_Twistd
			int data_size=0;
			d+=xsm_headers.deserializeArrayHeader(src, offset+d,ref data_size);
			// Rejects a negative count, or one larger than the bytes left after the headers,
			// before any list is allocated or grown. For example, a count of 20 with only 10 bytes
			// remaining throws.
			if(data_size<0 || data_size>src.Length-(offset+d))
				throw new IndexOutOfRangeException("array size exceeds remaining buffer");
			// New slots are filled with default pairs because the decode loop below writes into
			// existing pair objects rather than creating them.
			if(_value.data==null) {
				_value.data = new XSMList<pair_Displacementd_Twistd>(data_size);
				for(int _seq_i=0;_seq_i<data_size;_seq_i++)
					_value.data[_seq_i]=xde_pair_Displacementd_Twistd.default_value();
			} else {
				if(_value.data.Capacity<data_size) {
					int _prv_cap_=_value.data.Capacity;
					_value.data.Capacity=data_size;
					for(int _seq_i=_prv_cap_;_seq_i<data_size;_seq_i++)
						_value.data[_seq_i]=xde_pair_Displacementd_Twistd.default_value();
				}
			}
			// Count is set only after capacity covers data_size, so the loop can reach every slot
			// it decodes into.
			_value.data.Count=data_size;
			for(int _seq_i=0;_seq_i<data_size; _seq_i++)
				d+=xde_pair_Displacementd_Twistd.deserialize(src, ref _value.data.Data[_seq_i], offset+d);
			return d;
		}
		public void Write(Stream dest, vector_pair_Displacementd_Twistd value)
		{
			// Serializing class/struct vector_pair_Displacementd_Twistd
			xsm_headers.WriteArrayHeader(1,dest);
			Registry.Write< XSMList<pair_Displacementd_Twistd> >(dest, value.data);
		}
		public void Read(Stream src, ref vector_pair_Displacementd_Twistd value)
		{
			// Deserializing class/struct vector_pair_Displacementd_Twistd
			xsm_headers.ReadArrayHeader(src);
			Registry.Read< XSMList<pair_Displacementd_Twistd> >(src, ref value.data);
		}
		public static bool fixedSize { get { return false; } }
		public vector_pair_Displacementd_Twistd DefaultValue()
		{
			return default_value();
		}
		public static vector_pair_Displacementd_Twistd default_value()
		{
			return new vector_pair_Displacementd_Twistd()
			{
			data=new XSMList<pair_Displacementd_Twistd>(),
			};
		}
		public static vector_pair_Displacementd_Twistd random_value()
		{
			vector_pair_Displacementd_Twistd _value=new vector_pair_Displacementd_Twistd();
			int data_size=3;
			_value.data = new XSMList<pair_Displacementd_Twistd>(data_size);
			for(int _seq_i=0;_seq_i<data_size; _seq_i++)
				_value.data.Add(xde_pair_Displacementd_Twistd.random_value());
			return _value;
		}
	}
}
