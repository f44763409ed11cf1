/*
 * Defines position_data, a displacement plus two float quality values, and art_body_data, an int
 * id paired with one position_data. Each gets field-wise value equality and a serializer that
 * encodes its fields by position as an array whose header comes from xsm_headers. Every serializer
 * has two paths: a byte-array path, where size gives the byte count, serialize writes at an offset
 * and deserialize reads back, each returning bytes used, and a stream path through Registry. The
 * art_body_data serializer hands its nested field to xde_position_data, so changing
 * position_data's field order changes both encodings.
 */
using System.IO;
using xde.unity.math;

namespace xde_types
{
public class position_data {
  public Displacement position;
  public float quality_trans;
  public float quality_rot;
  /// <summary>
  /// Two instances are equal when position matches by Equals and both qualities match by
  /// float.Equals. A null argument, or one of another type, gives false.
  /// </summary>
  public override bool Equals(object other)
  {
    position_data r = other as position_data;
    return r != null &&
    (position==null?r.position==null:position.Equals(r.position)) &&
    (quality_trans==null?r.quality_trans==null:quality_trans.Equals(r.quality_trans)) &&
    (quality_rot==null?r.quality_rot==null:quality_rot.Equals(r.quality_rot));
  }

  /// <summary>
  /// XORs the member hashes, starting from 0, and a null position contributes nothing. Equal
  /// objects hash alike because the same fields feed Equals.
  /// </summary>
  public override int GetHashCode()
  {
    return 0
        ^ (position==null?0:position.GetHashCode())
        ^ (quality_trans==null?0:quality_trans.GetHashCode())
        ^ (quality_rot==null?0:quality_rot.GetHashCode())
            ;
  }

  /// <summary>
  /// Two nulls give true and a single null gives false before any field is read, so the member
  /// checks below never dereference a null side.
  /// </summary>
  public static bool operator==(position_data l,position_data r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.position==null) && (r.position==null) || (l.position!=null) && (r.position!=null) && l.position==r.position)
     && ((l.quality_trans==null) && (r.quality_trans==null) || (l.quality_trans!=null) && (r.quality_trans!=null) && l.quality_trans==r.quality_trans)
     && ((l.quality_rot==null) && (r.quality_rot==null) || (l.quality_rot!=null) && (r.quality_rot!=null) && l.quality_rot==r.quality_rot)
            ;
        }
  public static bool operator!=(position_data l,position_data r)
        {
            return !(l==r);
        }

}
public class xde_position_data :  almedor.serialization.msgpack.ISerializer<position_data>
{

        /// <summary>
        /// Adds the header for a three-element array to each field's encoded size, in the order
        /// serialize writes them. The result is the room a caller must reserve in dest from offset
        /// onward.
        /// </summary>
        public static int size(ref position_data _value){  int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
    size += xde_displacementf.size(ref _value.position);
    size += xde_float.size(ref _value.quality_trans);
    size += xde_float.size(ref _value.quality_rot);
    return size;
        }

        /// <summary>
        /// Each field is written at offset plus the bytes already written, and the running total is
        /// returned, so a caller can place the next value right after it.
        /// </summary>
        public static int serialize(byte[] dest,position_data value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,3,offset+size);
    size += xde_displacementf.serialize(dest,value.position,offset+size);
    size += xde_float.serialize(dest,value.quality_trans,offset+size);
    size += xde_float.serialize(dest,value.quality_rot,offset+size);
            return size;
        }

        /// <summary>
        /// Fills the given instance through ref, so _value must be non-null or the first field
        /// access throws. The header's element count lands in __x7, and the three fields are then
        /// read by position in the order they were written.
        /// </summary>
        public static int deserialize(byte[] src,ref position_data _value,int offset)
        {
            int size = 0;

          int __x7 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x7);
    size += xde_displacementf.deserialize(src,ref _value.position,offset+size);
    size += xde_float.deserialize(src,ref _value.quality_trans,offset+size);
    size += xde_float.deserialize(src,ref _value.quality_rot,offset+size);
            return size;
        }

        /// <summary>
        /// Stream counterpart of serialize: it writes the header first, then each field through
        /// Registry by field type. The field order here must stay the same as in Read and in the
        /// byte-array methods.
        /// </summary>
        public void Write(Stream dest,position_data value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3,dest);
     almedor.serialization.msgpack.Registry.Write<Displacement>(dest,value.position);
     almedor.serialization.msgpack.Registry.Write<float>(dest,value.quality_trans);
     almedor.serialization.msgpack.Registry.Write<float>(dest,value.quality_rot);
        }

        public void Read(Stream src,ref position_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<Displacement>(src,ref value.position);
     almedor.serialization.msgpack.Registry.Read<float>(src,ref value.quality_trans);
     almedor.serialization.msgpack.Registry.Read<float>(src,ref value.quality_rot);
        }

        /// <summary>
        /// One check per field, in field order, and any variable-size field makes the whole record
        /// variable-size. A true result lets list code multiply one element's size by the count.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if(!xde_displacementf.fixedSize) return false;
                if(!xde_float.fixedSize) return false;
                if(!xde_float.fixedSize) return false;
                return  true;
            }
        }  

        public position_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Returns a new object on each call, so a caller may change it without affecting other
        /// defaults.
        /// </summary>
        public static position_data default_value()
        {
          return new position_data()
          {
          position = xde_displacementf.default_value(),
          quality_trans = xde_float.default_value(),
          quality_rot = xde_float.default_value()
          };
        }

        public static position_data random_value()
        {
          return new position_data()
          {
          position = xde_displacementf.random_value(),
          quality_trans = xde_float.random_value(),
          quality_rot = xde_float.random_value()
          };
        }
}

public class art_body_data {
  public int body_id;
  public position_data data;
  /// <summary>
  /// Equality covers body_id and data. body_id is an int, so its null test is always false, and
  /// data defers to position_data.Equals.
  /// </summary>
  public override bool Equals(object other)
  {
    art_body_data r = other as art_body_data;
    return r != null &&
    (body_id==null?r.body_id==null:body_id.Equals(r.body_id)) &&
    (data==null?r.data==null:data.Equals(r.data));
  }

  public override int GetHashCode()
  {
    return 0
        ^ (body_id==null?0:body_id.GetHashCode())
        ^ (data==null?0:data.GetHashCode())
            ;
  }

  /// <summary>
  /// data is compared with position_data's own ==, so nested records compare field by field rather
  /// than by reference.
  /// </summary>
  public static bool operator==(art_body_data l,art_body_data r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.body_id==null) && (r.body_id==null) || (l.body_id!=null) && (r.body_id!=null) && l.body_id==r.body_id)
     && ((l.data==null) && (r.data==null) || (l.data!=null) && (r.data!=null) && l.data==r.data)
            ;
        }
  public static bool operator!=(art_body_data l,art_body_data r)
        {
            return !(l==r);
        }

}
public class xde_art_body_data :  almedor.serialization.msgpack.ISerializer<art_body_data>
{

        /// <summary>
        /// Adds the header for two elements, body_id, and the full size of the nested
        /// position_data, which includes its own three-element header.
        /// </summary>
        public static int size(ref art_body_data _value){  int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
    size += xde_int.size(ref _value.body_id);
    size += xde_position_data.size(ref _value.data);
    return size;
        }

        /// <summary>
        /// The nested record is written inline right after body_id, so the output is a two-element
        /// array whose second element is itself a three-element array.
        /// </summary>
        public static int serialize(byte[] dest,art_body_data value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,2,offset+size);
    size += xde_int.serialize(dest,value.body_id,offset+size);
    size += xde_position_data.serialize(dest,value.data,offset+size);
            return size;
        }

        /// <summary>
        /// value.data is passed by ref into xde_position_data.deserialize, which reads its fields
        /// in place, so data must be non-null before this call, as default_value provides.
        /// </summary>
        public static int deserialize(byte[] src,ref art_body_data _value,int offset)
        {
            int size = 0;

          int __x9 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x9);
    size += xde_int.deserialize(src,ref _value.body_id,offset+size);
    size += xde_position_data.deserialize(src,ref _value.data,offset+size);
            return size;
        }

        public void Write(Stream dest,art_body_data value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2,dest);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.body_id);
     almedor.serialization.msgpack.Registry.Write<position_data>(dest,value.data);
        }

        public void Read(Stream src,ref art_body_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.body_id);
     almedor.serialization.msgpack.Registry.Read<position_data>(src,ref value.data);
        }

        public static bool fixedSize
        {
            get
            {
                if(!xde_int.fixedSize) return false;
                if(!xde_position_data.fixedSize) return false;
                return  true;
            }
        }  

        public art_body_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// The nested data comes from xde_position_data.default_value, which gives deserialize a
        /// populated object to fill.
        /// </summary>
        public static art_body_data default_value()
        {
          return new art_body_data()
          {
          body_id = xde_int.default_value(),
          data = xde_position_data.default_value()
          };
        }

        public static art_body_data random_value()
        {
          return new art_body_data()
          {
          body_id = xde_int.random_value(),
          data = xde_position_data.random_value()
          };
        }
}
}
