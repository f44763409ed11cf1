/*
 * Encodes a mesh_batch as an array of three lists, vertices, edges and triangles, each written as
 * its own array header followed by its elements, and decodes that back into the same object. size
 * predicts the bytes serialize writes, and deserialize reuses the existing lists, sets each list's
 * Count to the decoded length and raises Capacity only when it is too small. The stream path
 * passes whole lists to Registry instead of walking their elements here.
 */
using System.IO;
using xde.unity.math;

namespace xde_types
{
public class xde_mesh_batch :  almedor.serialization.msgpack.ISerializer<mesh_batch>
{

        /// <summary>
        /// Returns the byte count the byte-array path will produce, so a caller can size the buffer
        /// before calling serialize. A null list counts as an empty one.
        /// </summary>
        public static int size(ref mesh_batch _value){  int size = 0;
    // The outer header covers the three lists; each list then adds its own header sized by its
    // element count.
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.vertices != null ? _value.vertices.Count : 0);
    if(_value.vertices != null)
    {
    if(_value.vertices.Count>0) 
    {
    // When the element serializer reports a fixed size, one element is measured and multiplied by
    // the count: 4 vertices at, say, 10 bytes each add 40. Otherwise each element is measured in
    // turn.
    if(xde_vector3d.fixedSize)
    {
    Vector3d __x0 = _value.vertices[0];
    size += _value.vertices.Count * xde_vector3d.size(ref __x0);
    }
    else
    {
    for(int i=0;i<_value.vertices.Count;i++)
    {
    Vector3d __x0 = _value.vertices[i];
    size += xde_vector3d.size(ref __x0);
    }
    }
    }
  }
    // Edges follow the same pattern, and a null list adds only an empty-array header, matching
    // what serialize writes.
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.edges != null ? _value.edges.Count : 0);
    if(_value.edges != null)
    {
    if(_value.edges.Count>0) 
    {
    if(xde_fixed_vector2i.fixedSize)
    {
    fixed_vector2i __x0 = _value.edges[0];
    size += _value.edges.Count * xde_fixed_vector2i.size(ref __x0);
    }
    else
    {
    for(int i=0;i<_value.edges.Count;i++)
    {
    fixed_vector2i __x0 = _value.edges[i];
    size += xde_fixed_vector2i.size(ref __x0);
    }
    }
    }
  }
    size += almedor.serialization.msgpack.xsm_headers.headerSize3(_value.triangles != null ? _value.triangles.Count : 0);
    if(_value.triangles != null)
    {
    if(_value.triangles.Count>0) 
    {
    if(xde_fixed_vector3i.fixedSize)
    {
    fixed_vector3i __x0 = _value.triangles[0];
    size += _value.triangles.Count * xde_fixed_vector3i.size(ref __x0);
    }
    else
    {
    for(int i=0;i<_value.triangles.Count;i++)
    {
    fixed_vector3i __x0 = _value.triangles[i];
    size += xde_fixed_vector3i.size(ref __x0);
    }
    }
    }
  }
    return size;
        }

        public static int serialize(byte[] dest,mesh_batch value,int offset)
        {
            int size = 0;
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,3,offset+size);
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value.vertices != null ? value.vertices.Count : 0,offset+size);
    // The null test sits in the loop condition, so a null list writes only its zero-count header
    // and no elements.
    for(int i=0;value.vertices != null && i<value.vertices.Count;i++)
    {
    size += xde_vector3d.serialize(dest,value.vertices[i],offset+size);
    }
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value.edges != null ? value.edges.Count : 0,offset+size);
    for(int i=0;value.edges != null && i<value.edges.Count;i++)
    {
    size += xde_fixed_vector2i.serialize(dest,value.edges[i],offset+size);
    }
    size += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value.triangles != null ? value.triangles.Count : 0,offset+size);
    for(int i=0;value.triangles != null && i<value.triangles.Count;i++)
    {
    size += xde_fixed_vector3i.serialize(dest,value.triangles[i],offset+size);
    }
            return size;
        }

        public static int deserialize(byte[] src,ref mesh_batch _value,int offset)
        {
            int size = 0;

          int __x13 = 0;
    // The outer header's count lands in __x13, and the three lists are then read in a fixed order.
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x13);
    int __x0 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x0);
    // A null list is created with capacity equal to the decoded count, and every index up to that
    // count is given a default element before Count is set, so the ref reads below have a slot to
    // fill.
    if(_value.vertices == null)
    {
        _value.vertices = new XSMList<Vector3d>(__x0);
        for(int i=0;i<__x0;i++)
        {
        _value.vertices[i] = xde_vector3d.default_value();
        }
    }
    else if(_value.vertices.Capacity < __x0)
    {
        // When the existing list is too small, Capacity is raised to the count and only indices
        // from the old capacity upward get defaults. With capacity 2 and count 5, slots 2 to 4 are
        // defaulted, and slots 0 and 1 keep their old elements until the reads below overwrite
        // them.
        int __oldCap = _value.vertices.Capacity;
        _value.vertices.Capacity = __x0;
        for(int i=__oldCap;i<__x0;i++)
        {
        _value.vertices[i] = xde_vector3d.default_value();
        }
    }
    // Count is set to the decoded length whether the list held more or fewer elements before.
    _value.vertices.Count = __x0;
    for(int i=0;i<__x0;i++)
    {
    // Each vertex is decoded by ref straight into the backing Data array, into the slots prepared
    // above.
    size += xde_vector3d.deserialize(src,ref _value.vertices.Data[i],offset+size);
    }

    int __x1 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x1);
    if(_value.edges == null)
    {
        _value.edges = new XSMList<fixed_vector2i>(__x1);
        for(int i=0;i<__x1;i++)
        {
        _value.edges[i] = xde_fixed_vector2i.default_value();
        }
    }
    else if(_value.edges.Capacity < __x1)
    {
        int __oldCap = _value.edges.Capacity;
        _value.edges.Capacity = __x1;
        for(int i=__oldCap;i<__x1;i++)
        {
        _value.edges[i] = xde_fixed_vector2i.default_value();
        }
    }
    // Edges, and then triangles, follow the same sequence: create or grow, set Count, fill. Each
    // uses its own header count.
    _value.edges.Count = __x1;
    for(int i=0;i<__x1;i++)
    {
    size += xde_fixed_vector2i.deserialize(src,ref _value.edges.Data[i],offset+size);
    }

    int __x2 = 0;
    size += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src,offset+size,ref __x2);
    if(_value.triangles == null)
    {
        _value.triangles = new XSMList<fixed_vector3i>(__x2);
        for(int i=0;i<__x2;i++)
        {
        _value.triangles[i] = xde_fixed_vector3i.default_value();
        }
    }
    else if(_value.triangles.Capacity < __x2)
    {
        int __oldCap = _value.triangles.Capacity;
        _value.triangles.Capacity = __x2;
        for(int i=__oldCap;i<__x2;i++)
        {
        _value.triangles[i] = xde_fixed_vector3i.default_value();
        }
    }
    _value.triangles.Count = __x2;
    for(int i=0;i<__x2;i++)
    {
    size += xde_fixed_vector3i.deserialize(src,ref _value.triangles.Data[i],offset+size);
    }
            return size;
        }

        /// <summary>
        /// Writes the three-element header, then each list as a single value through Registry by
        /// its XSMList type, in the same order as serialize.
        /// </summary>
        public void Write(Stream dest,mesh_batch value)
        {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3,dest);
     almedor.serialization.msgpack.Registry.Write<XSMList<Vector3d>>(dest,value.vertices);
     almedor.serialization.msgpack.Registry.Write<XSMList<fixed_vector2i>>(dest,value.edges);
     almedor.serialization.msgpack.Registry.Write<XSMList<fixed_vector3i>>(dest,value.triangles);
        }

        public void Read(Stream src,ref mesh_batch value)
        {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
     almedor.serialization.msgpack.Registry.Read<XSMList<Vector3d>>(src,ref value.vertices);
     almedor.serialization.msgpack.Registry.Read<XSMList<fixed_vector2i>>(src,ref value.edges);
     almedor.serialization.msgpack.Registry.Read<XSMList<fixed_vector3i>>(src,ref value.triangles);
        }

        /// <summary>
        /// Always false, because the byte count depends on the lengths of the three lists.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return  false;
            }
        }  

        public mesh_batch DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// The defaults are three empty, non-null lists, which deserialize reuses rather than
        /// creating new ones.
        /// </summary>
        public static mesh_batch default_value()
        {
          return new mesh_batch()
          {
          vertices = new XSMList<Vector3d>(),
          edges = new XSMList<fixed_vector2i>(),
          triangles = new XSMList<fixed_vector3i>()
          };
        }

        /// <summary>
        /// Each list gets exactly three random elements, added through Add.
        /// </summary>
        public static mesh_batch random_value()
        {
          mesh_batch value = new mesh_batch();
    int size = 3;
    value.vertices = new XSMList<Vector3d>(size);
    for(int i=0;i<size;i++)
    {
    value.vertices.Add(xde_vector3d.random_value());
    }
    value.edges = new XSMList<fixed_vector2i>(size);
    for(int i=0;i<size;i++)
    {
    value.edges.Add(xde_fixed_vector2i.random_value());
    }
    value.triangles = new XSMList<fixed_vector3i>(size);
    for(int i=0;i<size;i++)
    {
    value.triangles.Add(xde_fixed_vector3i.random_value());
    }
            return value;
        }
}
}
