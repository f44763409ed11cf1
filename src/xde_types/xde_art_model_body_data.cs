/*
 * Defines art_model_body_data, which tags a position_data with a model id and a body id, and gives
 * it field-wise value equality. Its serializer, xde_art_model_body_data, encodes the three fields
 * by position as an array on both the byte-array path and the stream path. The nested
 * position_data goes through xde_position_data, so its array appears inline after the two ids.
 */
using System.IO;
using xde.unity.math;

namespace xde_types
{
public class art_model_body_data {
  public int model_id;
  public int body_id;
  public position_data data;
  /// <summary>
  /// Both ids and the nested data must match. The int null tests are always false, so int.Equals
  /// decides for the ids.
  /// </summary>
  public override bool Equals(object other)
  {
    art_model_body_data r = other as art_model_body_data;
    return r != null &&
    (model_id==null?r.model_id==null:model_id.Equals(r.model_id)) &&
    (body_id==null?r.body_id==null:body_id.Equals(r.body_id)) &&
    (data==null?r.data==null:data.Equals(r.data));
  }

  public override int GetHashCode()
  {
    return 0
        ^ (model_id==null?0:model_id.GetHashCode())
        ^ (body_id==null?0:body_id.GetHashCode())
        ^ (data==null?0:data.GetHashCode())
            ;
  }

  /// <summary>
  /// After the null checks on each side, the nested data is compared with position_data's ==, field
  /// by field.
  /// </summary>
  public static bool operator==(art_model_body_data l,art_model_body_data r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.model_id==null) && (r.model_id==null) || (l.model_id!=null) && (r.model_id!=null) && l.model_id==r.model_id)
     && ((l.body_id==null) && (r.body_id==null) || (l.body_id!=null) && (r.body_id!=null) && l.body_id==r.body_id)
     && ((l.data==null) && (r.data==null) || (l.data!=null) && (r.data!=null) && l.data==r.data)
            ;
        }
  public static bool operator!=(art_model_body_data l,art_model_body_data r)
        {
            return !(l==r);
        }

}
public class xde_art_model_body_data :  almedor.serialization.msgpack.ISerializer<art_model_body_data>
{

        /// <summary>
        /// Adds the header for three elements, two ints, and the nested position_data's size, which
        /// includes its own header.
        /// </summary>
        public static int size(ref art_model_body_data _value){  int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
    size += xde_int.size(ref _value.model_id);
    size += xde_int.size(ref _value.body_id);
    size += xde_position_data.size(ref _value.data);
    return size;
        }

        public static int serialize(byte[] dest,art_model_body_data value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,3,offset+size);
    size += xde_int.serialize(dest,value.model_id,offset+size);
    size += xde_int.serialize(dest,value.body_id,offset+size);
    size += xde_position_data.serialize(dest,value.data,offset+size);
            return size;
        }

        /// <summary>
        /// Reads model_id, then body_id, then data, in the order serialize wrote them. Both ids
        /// share one encoding, so swapping their two lines would swap the ids without any error.
        /// </summary>
        public static int deserialize(byte[] src,ref art_model_body_data _value,int offset)
        {
            int size = 0;

          int __x11 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x11);
    size += xde_int.deserialize(src,ref _value.model_id,offset+size);
    size += xde_int.deserialize(src,ref _value.body_id,offset+size);
    size += xde_position_data.deserialize(src,ref _value.data,offset+size);
            return size;
        }

        public void Write(Stream dest,art_model_body_data value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3,dest);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.model_id);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.body_id);
     almedor.serialization.msgpack.Registry.Write<position_data>(dest,value.data);
        }

        public void Read(Stream src,ref art_model_body_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.model_id);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.body_id);
     almedor.serialization.msgpack.Registry.Read<position_data>(src,ref value.data);
        }

        /// <summary>
        /// True only if both int checks and the nested position_data check pass.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if(!xde_int.fixedSize) return false;
                if(!xde_int.fixedSize) return false;
                if(!xde_position_data.fixedSize) return false;
                return  true;
            }
        }  

        public art_model_body_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// data starts as a full default position_data, so deserialize can fill it in place.
        /// </summary>
        public static art_model_body_data default_value()
        {
          return new art_model_body_data()
          {
          model_id = xde_int.default_value(),
          body_id = xde_int.default_value(),
          data = xde_position_data.default_value()
          };
        }

        public static art_model_body_data random_value()
        {
          return new art_model_body_data()
          {
          model_id = xde_int.random_value(),
          body_id = xde_int.random_value(),
          data = xde_position_data.random_value()
          };
        }
}
}
