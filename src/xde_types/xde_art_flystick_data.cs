/*
 * Defines art_flystick_data, which holds an id, a displacement, a quality value, a button count, a
 * list of button ints and a list of joystick doubles, and gives it field-wise value equality. Its
 * serializer, xde_art_flystick_data, encodes the six fields by position as an array, on a
 * byte-array path (size, serialize and deserialize at an offset) and on a stream path (Write and
 * Read through Registry). All five encoding methods walk the fields in the same order, so a change
 * to one needs the same change in the others.
 */
using System.IO;
using xde.unity.math;

namespace xde_types
{
public class art_flystick_data {
  public int flystick_id;
  public Displacement position;
  public float quality;
  public int num_button;
  public vector_int button;
  public vector_double joystick;
  /// <summary>
  /// The lists are compared with their own Equals, so whether button and joystick compare by
  /// content or by reference depends on vector_int and vector_double.
  /// </summary>
  public override bool Equals(object other)
  {
    art_flystick_data r = other as art_flystick_data;
    return r != null &&
    (flystick_id==null?r.flystick_id==null:flystick_id.Equals(r.flystick_id)) &&
    (position==null?r.position==null:position.Equals(r.position)) &&
    (quality==null?r.quality==null:quality.Equals(r.quality)) &&
    (num_button==null?r.num_button==null:num_button.Equals(r.num_button)) &&
    (button==null?r.button==null:button.Equals(r.button)) &&
    (joystick==null?r.joystick==null:joystick.Equals(r.joystick));
  }

  /// <summary>
  /// XOR of six hashes, so two fields with equal hashes cancel: flystick_id 5 and num_button 5
  /// contribute 5 ^ 5 = 0.
  /// </summary>
  public override int GetHashCode()
  {
    return 0
        ^ (flystick_id==null?0:flystick_id.GetHashCode())
        ^ (position==null?0:position.GetHashCode())
        ^ (quality==null?0:quality.GetHashCode())
        ^ (num_button==null?0:num_button.GetHashCode())
        ^ (button==null?0:button.GetHashCode())
        ^ (joystick==null?0:joystick.GetHashCode())
            ;
  }

  /// <summary>
  /// Uses == on button and joystick, so lists without an == overload count as equal here only when
  /// both sides hold the same instance.
  /// </summary>
  public static bool operator==(art_flystick_data l,art_flystick_data r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.flystick_id==null) && (r.flystick_id==null) || (l.flystick_id!=null) && (r.flystick_id!=null) && l.flystick_id==r.flystick_id)
     && ((l.position==null) && (r.position==null) || (l.position!=null) && (r.position!=null) && l.position==r.position)
     && ((l.quality==null) && (r.quality==null) || (l.quality!=null) && (r.quality!=null) && l.quality==r.quality)
     && ((l.num_button==null) && (r.num_button==null) || (l.num_button!=null) && (r.num_button!=null) && l.num_button==r.num_button)
     && ((l.button==null) && (r.button==null) || (l.button!=null) && (r.button!=null) && l.button==r.button)
     && ((l.joystick==null) && (r.joystick==null) || (l.joystick!=null) && (r.joystick!=null) && l.joystick==r.joystick)
            ;
        }
  public static bool operator!=(art_flystick_data l,art_flystick_data r)
        {
            return !(l==r);
        }

}
public class xde_art_flystick_data :  almedor.serialization.msgpack.ISerializer<art_flystick_data>
{

        /// <summary>
        /// Adds the header for six elements to each field's size; the two vector sizes are measured
        /// from the value itself.
        /// </summary>
        public static int size(ref art_flystick_data _value){  int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(6);
    size += xde_int.size(ref _value.flystick_id);
    size += xde_displacementf.size(ref _value.position);
    size += xde_float.size(ref _value.quality);
    size += xde_int.size(ref _value.num_button);
    size += xde_vector_int.size(ref _value.button);
    size += xde_vector_double.size(ref _value.joystick);
    return size;
        }

        /// <summary>
        /// num_button is written as its own int, separate from the number of entries in button, so
        /// the two travel separately in the encoding.
        /// </summary>
        public static int serialize(byte[] dest,art_flystick_data value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,6,offset+size);
    size += xde_int.serialize(dest,value.flystick_id,offset+size);
    size += xde_displacementf.serialize(dest,value.position,offset+size);
    size += xde_float.serialize(dest,value.quality,offset+size);
    size += xde_int.serialize(dest,value.num_button,offset+size);
    size += xde_vector_int.serialize(dest,value.button,offset+size);
    size += xde_vector_double.serialize(dest,value.joystick,offset+size);
            return size;
        }

        /// <summary>
        /// Every field is read in place through ref on _value, so _value must be non-null; fields
        /// are read in the order serialize wrote them.
        /// </summary>
        public static int deserialize(byte[] src,ref art_flystick_data _value,int offset)
        {
            int size = 0;

          int __x15 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x15);
    size += xde_int.deserialize(src,ref _value.flystick_id,offset+size);
    size += xde_displacementf.deserialize(src,ref _value.position,offset+size);
    size += xde_float.deserialize(src,ref _value.quality,offset+size);
    size += xde_int.deserialize(src,ref _value.num_button,offset+size);
    size += xde_vector_int.deserialize(src,ref _value.button,offset+size);
    size += xde_vector_double.deserialize(src,ref _value.joystick,offset+size);
            return size;
        }

        /// <summary>
        /// Mirrors serialize but writes to a Stream, with no offset to track, sending each field
        /// through Registry by its type.
        /// </summary>
        public void Write(Stream dest,art_flystick_data value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(6,dest);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.flystick_id);
     almedor.serialization.msgpack.Registry.Write<Displacement>(dest,value.position);
     almedor.serialization.msgpack.Registry.Write<float>(dest,value.quality);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.num_button);
     almedor.serialization.msgpack.Registry.Write<vector_int>(dest,value.button);
     almedor.serialization.msgpack.Registry.Write<vector_double>(dest,value.joystick);
        }

        public void Read(Stream src,ref art_flystick_data value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.flystick_id);
     almedor.serialization.msgpack.Registry.Read<Displacement>(src,ref value.position);
     almedor.serialization.msgpack.Registry.Read<float>(src,ref value.quality);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.num_button);
     almedor.serialization.msgpack.Registry.Read<vector_int>(src,ref value.button);
     almedor.serialization.msgpack.Registry.Read<vector_double>(src,ref value.joystick);
        }

        /// <summary>
        /// One check per field, with xde_int checked once for each int field; the result is true
        /// only if all six are fixed.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if(!xde_int.fixedSize) return false;
                if(!xde_displacementf.fixedSize) return false;
                if(!xde_float.fixedSize) return false;
                if(!xde_int.fixedSize) return false;
                if(!xde_vector_int.fixedSize) return false;
                if(!xde_vector_double.fixedSize) return false;
                return  true;
            }
        }  

        public art_flystick_data DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Builds a new instance on each call, and each list comes from its own serializer's
        /// default_value.
        /// </summary>
        public static art_flystick_data default_value()
        {
          return new art_flystick_data()
          {
          flystick_id = xde_int.default_value(),
          position = xde_displacementf.default_value(),
          quality = xde_float.default_value(),
          num_button = xde_int.default_value(),
          button = xde_vector_int.default_value(),
          joystick = xde_vector_double.default_value()
          };
        }

        /// <summary>
        /// num_button and button come from separate random calls, so the count need not match the
        /// list length.
        /// </summary>
        public static art_flystick_data random_value()
        {
          return new art_flystick_data()
          {
          flystick_id = xde_int.random_value(),
          position = xde_displacementf.random_value(),
          quality = xde_float.random_value(),
          num_button = xde_int.random_value(),
          button = xde_vector_int.random_value(),
          joystick = xde_vector_double.random_value()
          };
        }
}
}
