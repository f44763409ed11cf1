/*
 * Defines mesh_info, which holds a mesh's vertex, triangle and edge counts plus a name, and gives
 * it field-wise value equality. Its serializer, xde_mesh_info, encodes the four fields by position
 * as an array, on a byte-array path (size, serialize and deserialize at an offset) and on a stream
 * path (Write and Read through Registry). The counts are stored as given, as plain ints alongside
 * the name.
 */
using System.IO;
using xde.unity.math;

namespace xde_types
{
public class mesh_info {
  public int vertices_count;
  public int triangles_count;
  public int edges_count;
  public string name;
  /// <summary>
  /// The three counts compare with int.Equals. name uses string.Equals, which is ordinal and
  /// case-sensitive, and a null name equals only another null name.
  /// </summary>
  public override bool Equals(object other)
  {
    mesh_info r = other as mesh_info;
    return r != null &&
    (vertices_count==null?r.vertices_count==null:vertices_count.Equals(r.vertices_count)) &&
    (triangles_count==null?r.triangles_count==null:triangles_count.Equals(r.triangles_count)) &&
    (edges_count==null?r.edges_count==null:edges_count.Equals(r.edges_count)) &&
    (name==null?r.name==null:name.Equals(r.name));
  }

  /// <summary>
  /// A null name adds 0 to the XOR, and each count adds its own value, since int.GetHashCode
  /// returns the int itself. Counts 3, 1 and 3 give 3 ^ 1 ^ 3 = 1 before the name is mixed in.
  /// </summary>
  public override int GetHashCode()
  {
    return 0
        ^ (vertices_count==null?0:vertices_count.GetHashCode())
        ^ (triangles_count==null?0:triangles_count.GetHashCode())
        ^ (edges_count==null?0:edges_count.GetHashCode())
        ^ (name==null?0:name.GetHashCode())
            ;
  }

  /// <summary>
  /// string's == compares contents, so two separate string instances with the same characters are
  /// equal here, matching Equals.
  /// </summary>
  public static bool operator==(mesh_info l,mesh_info r)
        {
            if (((object)l == null)) { return ((object)r == null); }
            if (((object)r == null)) { return false; }
            return 1!=0
     && ((l.vertices_count==null) && (r.vertices_count==null) || (l.vertices_count!=null) && (r.vertices_count!=null) && l.vertices_count==r.vertices_count)
     && ((l.triangles_count==null) && (r.triangles_count==null) || (l.triangles_count!=null) && (r.triangles_count!=null) && l.triangles_count==r.triangles_count)
     && ((l.edges_count==null) && (r.edges_count==null) || (l.edges_count!=null) && (r.edges_count!=null) && l.edges_count==r.edges_count)
     && ((l.name==null) && (r.name==null) || (l.name!=null) && (r.name!=null) && l.name==r.name)
            ;
        }
  public static bool operator!=(mesh_info l,mesh_info r)
        {
            return !(l==r);
        }

}
public class xde_mesh_info :  almedor.serialization.msgpack.ISerializer<mesh_info>
{

        /// <summary>
        /// Adds the header for four elements, three ints and the name, whose size is measured from
        /// the string itself.
        /// </summary>
        public static int size(ref mesh_info _value){  int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
    size += xde_int.size(ref _value.vertices_count);
    size += xde_int.size(ref _value.triangles_count);
    size += xde_int.size(ref _value.edges_count);
    size += xde_string.size(ref _value.name);
    return size;
        }

        public static int serialize(byte[] dest,mesh_info value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,4,offset+size);
    size += xde_int.serialize(dest,value.vertices_count,offset+size);
    size += xde_int.serialize(dest,value.triangles_count,offset+size);
    size += xde_int.serialize(dest,value.edges_count,offset+size);
    size += xde_string.serialize(dest,value.name,offset+size);
            return size;
        }

        /// <summary>
        /// Reads the counts in the order vertices, triangles, edges, matching serialize. All three
        /// share one encoding, so reordering any two of these lines would swap the values without
        /// any error.
        /// </summary>
        public static int deserialize(byte[] src,ref mesh_info _value,int offset)
        {
            int size = 0;

          int __x5 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x5);
    size += xde_int.deserialize(src,ref _value.vertices_count,offset+size);
    size += xde_int.deserialize(src,ref _value.triangles_count,offset+size);
    size += xde_int.deserialize(src,ref _value.edges_count,offset+size);
    size += xde_string.deserialize(src,ref _value.name,offset+size);
            return size;
        }

        public void Write(Stream dest,mesh_info value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(4,dest);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.vertices_count);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.triangles_count);
     almedor.serialization.msgpack.Registry.Write<int>(dest,value.edges_count);
     almedor.serialization.msgpack.Registry.Write<string>(dest,value.name);
        }

        public void Read(Stream src,ref mesh_info value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.vertices_count);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.triangles_count);
     almedor.serialization.msgpack.Registry.Read<int>(src,ref value.edges_count);
     almedor.serialization.msgpack.Registry.Read<string>(src,ref value.name);
        }

        /// <summary>
        /// True only if all four serializers report fixed sizes, so the answer rests on what
        /// xde_string reports.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                if(!xde_int.fixedSize) return false;
                if(!xde_int.fixedSize) return false;
                if(!xde_int.fixedSize) return false;
                if(!xde_string.fixedSize) return false;
                return  true;
            }
        }  

        public mesh_info DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Builds a new instance on each call from each field serializer's default.
        /// </summary>
        public static mesh_info default_value()
        {
          return new mesh_info()
          {
          vertices_count = xde_int.default_value(),
          triangles_count = xde_int.default_value(),
          edges_count = xde_int.default_value(),
          name = xde_string.default_value()
          };
        }

        /// <summary>
        /// The random counts are drawn separately from each other and from the name.
        /// </summary>
        public static mesh_info random_value()
        {
          return new mesh_info()
          {
          vertices_count = xde_int.random_value(),
          triangles_count = xde_int.random_value(),
          edges_count = xde_int.random_value(),
          name = xde_string.random_value()
          };
        }
}
}
