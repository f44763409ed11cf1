/*
 * Defines plain data classes (signed and unsigned integer 2D/3D vectors, per-frame statistics, an
 * integration result and a mesh batch) and serializer classes that encode them as arrays through
 * the almedor msgpack helpers. Each serializer has two routes: a byte-array route, where size sums
 * the bytes, serialize writes them at an offset and deserialize reads them back, and a stream
 * route where Write and Read send each field through Registry by its type. Every record goes out
 * as an array header holding its field count, followed by the fields in declaration order. Nothing
 * marks which value belongs to which field, so the field order must match across size, serialize,
 * deserialize, Write and Read. A caller on the byte-array route first calls size to learn how
 * large dest must be, because serialize writes straight into the given buffer at running offsets.
 */
using System;
using System.IO;
using System.Linq;
using xde.unity.math;
using almedor.serialization;
using almedor.serialization.msgpack;
using static almedor.serialization.msgpack.xsm_headers;

namespace xde_types {
    /// <summary>
    /// A list of points expressed as xde_vector_pair_double_double
    /// </summary>
    public class xde_vector_pair_double_double:almedor.serialization.msgpack.ISerializer<vector_pair_double_double> 
    {
                                
        /// <summary>
        /// Counts the bytes serialize will need. It adds a one-entry outer header, then, if data is
        /// non-null, a header for the element count and the element bytes. If the element
        /// serializer reports a fixed size, it multiplies the first element's size by the count: 4
        /// elements of 18 bytes each give 72 without visiting the rest. Otherwise it sums each
        /// element. When data is null, only the outer header is counted.
        /// </summary>
        public static int size(ref vector_pair_double_double _value)
        {
            int size=0;
            // The outer array has one entry because the record has only the data field.
            size += headerSize3(1);
        
            //data
            if (_value.data!=null) 
            {
                size += headerSize3(_value.data.Count);//number of elements
                if (_value.data.Count>0) {
                
                    //array is dynamic or elements are dynamic
                    if (xde_pair_double_double.fixedSize) { 
                        // The element is copied into a local because size takes its argument by
                        // ref, and the result of an indexer cannot be passed by ref.
                        pair_double_double first=_value.data[0];
                        size+= _value.data.Count*xde_pair_double_double.size(ref first);//all elements are fixed and same size
                    } else {
                        for(int i=0;i<_value.data.Count;i++) {
                            pair_double_double current=_value.data[i];
                            size+=xde_pair_double_double.size(ref current);
                        }
                    }
                }
              }
              
        
            return size;
        }
        
        /// <summary>
        /// Writes the outer one-entry header, the element-count header, then each element in list
        /// order. i counts the bytes written after offset, and the method returns the total.
        /// Because it reads value.data.Count directly, data must be non-null here. default_value
        /// supplies an empty list for that reason.
        /// </summary>
        public static int serialize(byte[] dest, vector_pair_double_double value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 1,offset+i);
        
        
            //data
            i += serializeArrayHeader(dest,value.data.Count,offset+i);
            for(int ri=0; ri<value.data.Count; ri++) 
            {
                i+=xde_pair_double_double.serialize(dest,value.data[ri],offset+i);
            }
              
        
            return i;
        }
        
        /// <summary>
        /// Reads the layout written by serialize and returns the bytes consumed. The existing list
        /// is reused where it can be, and each element is decoded in place.
        /// </summary>
        public static int deserialize(byte[] src, ref vector_pair_double_double _value, int offset) {
            int i=0;
            
            int x0=0;
            // x0 receives the outer header's count. It is read only to move i past the header, and
            // its value is not checked.
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            //data
            int n0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref n0);
            // A missing list is created with room for n0 elements, and every slot up to n0 gets a
            // default element before data is read into it by reference.
            if(_value.data==null) {
                _value.data=new XSMList<pair_double_double>((int)n0);
                for(int iii=0;iii<n0;iii++) {
                    _value.data[iii]=xde_pair_double_double.default_value();
                }
            } else if(_value.data.Capacity<(int)n0) {
                
                // If the list exists but is too small, capacity grows to n0, and only the new
                // slots from the old capacity up to n0 get defaults. Existing slots keep their
                // objects and are overwritten by the reads below. If capacity already suffices, no
                // allocation happens: a list with capacity 10 receiving 3 elements keeps its
                // storage.
                int oldCapacity=_value.data.Capacity;
            
                _value.data.Capacity=(int)n0;
                
                for(int iii=oldCapacity;iii<(int)n0;iii++) {
                    _value.data[iii]=xde_pair_double_double.default_value();
                }
            }
            // Count is set to exactly n0 before reading, so a list that previously held more
            // elements now reports only the ones just received.
            _value.data.Count=(int)n0;
            for(int ii=0;ii<n0;ii++) {
                
                
                // Decoding goes straight into the backing Data array by ref, so each element is
                // filled where it sits instead of through the indexer.
                i+=xde_pair_double_double.deserialize(src,ref _value.data.Data[ii],offset+i);
                
            }
            
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route. It writes the same one-entry header, then hands the whole list to
        /// Registry, which picks the serializer registered for XSMList&lt;pair_double_double&gt;.
        /// </summary>
        public void Write(System.IO.Stream dest, vector_pair_double_double value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1,dest);
            almedor.serialization.msgpack.Registry.Write<XSMList<pair_double_double>>(dest,value.data);
        }

        /// <summary>
        /// The header count returned here is discarded. The list is read into value.data by
        /// reference, so Registry may fill an existing list or assign a new one.
        /// </summary>
        public void Read(System.IO.Stream src, ref vector_pair_double_double value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<XSMList<pair_double_double>>(src,ref value.data);
        }
        
        /// <summary>
        /// Always false, since the encoded length depends on how many elements the list holds.
        /// </summary>
        public static bool fixedSize {
            get {
                return false;
            }
        }
        
        public vector_pair_double_double DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// Returns an empty list rather than null, which matters to serialize because it reads
        /// data.Count without a null check.
        /// </summary>
        public static vector_pair_double_double default_value() {
            return new vector_pair_double_double() {
              data=new XSMList<pair_double_double>() };
        }
        
        /// <summary>
        /// Always produces exactly three random elements. The count is a fixed local and is not
        /// randomised.
        /// </summary>
        public static vector_pair_double_double random_value() {
            vector_pair_double_double temp=new vector_pair_double_double();
            
            int temp1=3;
            temp.data=new XSMList<pair_double_double>(temp1);
            for(int iii=0;iii<temp1;iii++) {
                temp.data.Add(xde_pair_double_double.random_value());
            }
            
            return temp;
        }
        
    }
    

    /// <summary>
    /// An unboxed 2d representation of int
    /// </summary>
    public class vector2i 
    {
        public int i;
        public int j;

        /// <summary>
        /// Matches only when other is a vector2i (or derived from it) and both coordinates are
        /// equal. A null other or another type gives false.
        /// </summary>
        public override bool Equals(object other) {
            return other is vector2i
                && this.i.Equals(((vector2i)other).i)
                && this.j.Equals(((vector2i)other).j)
                ;
        }

        /// <summary>
        /// XOR of the two coordinates. Since int.GetHashCode returns the value itself, (1,2) and
        /// (2,1) both hash to 3, and any vector with i equal to j hashes to 0. Equal vectors still
        /// always share a hash.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.i.GetHashCode()
                ^ this.j.GetHashCode()
                ;
        }

        /// <summary>
        /// The casts to object make the null checks compare references rather than calling this
        /// operator again. Two nulls are equal, exactly one null is unequal, and otherwise both
        /// coordinates are compared.
        /// </summary>
        public static bool operator ==(vector2i left, vector2i right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.i==right.i
                &&left.j==right.j
                ;
        }

        /// <summary>
        /// Defined as the negation of == so the two operators cannot disagree.
        /// </summary>
        public static bool operator !=(vector2i left, vector2i right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for vector2i, encoded as a two-entry array holding i then j.
    /// </summary>
    public class xde_vector2i:almedor.serialization.msgpack.ISerializer<vector2i> 
    {
                                
        /// <summary>
        /// Two-entry header plus each coordinate's encoded size. The size is taken per value
        /// because xde_int.size receives the value itself.
        /// </summary>
        public static int size(ref vector2i _value)
        {
            return 0
                + xsm_headers.headerSize3(2)
                + xde_int.size(ref _value.i)
                + xde_int.size(ref _value.j)
                ;
        }
        
        /// <summary>
        /// Writes i before j. deserialize and Read depend on that order, and the return value is
        /// the byte count written after offset.
        /// </summary>
        public static int serialize(byte[] dest, vector2i value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 2,offset+i);
        
            
            i+=xde_int.serialize(dest,value.i,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.j,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// _value must already reference an instance, because the coordinates are written through
        /// it. default_value provides one. The header count in x0 is read only to skip the header,
        /// so the input is assumed to carry two entries.
        /// </summary>
        public static int deserialize(byte[] src, ref vector2i _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_int.deserialize(src,ref _value.i,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.j,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route with the same layout: a two-entry header, then i and j, each sent through
        /// Registry as int.
        /// </summary>
        public void Write(System.IO.Stream dest, vector2i value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2,dest);
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.i);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.j);
        
        }

        /// <summary>
        /// The header count is discarded, and the coordinates are read into the existing instance,
        /// which must be non-null.
        /// </summary>
        public void Read(System.IO.Stream src, ref vector2i value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.i);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.j);
        }
        
        /// <summary>
        /// Both checks ask the same question because both fields are int, so the result is simply
        /// xde_int.fixedSize.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public vector2i DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// Both coordinates take xde_int's default value.
        /// </summary>
        public static vector2i default_value() {
            return new vector2i() {
              i=xde_int.default_value(),
              j=xde_int.default_value() };
        }
        
        /// <summary>
        /// Each coordinate is drawn independently from xde_int.random_value.
        /// </summary>
        public static vector2i random_value() {
            return new vector2i() {
            
              i=xde_int.random_value(),
            
              j=xde_int.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// An unboxed 3d representation of int
    /// </summary>
    public class vector3i 
    {
        public int i;
        public int j;
        public int k;

        /// <summary>
        /// Matches only when other is a vector3i and all three coordinates are equal.
        /// </summary>
        public override bool Equals(object other) {
            return other is vector3i
                && this.i.Equals(((vector3i)other).i)
                && this.j.Equals(((vector3i)other).j)
                && this.k.Equals(((vector3i)other).k)
                ;
        }

        /// <summary>
        /// XOR of the three coordinates. Reordering them leaves the hash unchanged, so (1,2,3) and
        /// (3,2,1) collide, while equal vectors always share a hash.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.i.GetHashCode()
                ^ this.j.GetHashCode()
                ^ this.k.GetHashCode()
                ;
        }

        /// <summary>
        /// Reference casts avoid recursing into this operator. Null handling matches vector2i: two
        /// nulls are equal, one null is unequal, otherwise i, j and k are compared.
        /// </summary>
        public static bool operator ==(vector3i left, vector3i right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.i==right.i
                &&left.j==right.j
                &&left.k==right.k
                ;
        }

        /// <summary>
        /// Negation of ==, which keeps the two operators consistent.
        /// </summary>
        public static bool operator !=(vector3i left, vector3i right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for vector3i, encoded as a three-entry array holding i, j and k in that order.
    /// </summary>
    public class xde_vector3i:almedor.serialization.msgpack.ISerializer<vector3i> 
    {
                                
        /// <summary>
        /// Three-entry header plus the encoded size of each coordinate, taken per value.
        /// </summary>
        public static int size(ref vector3i _value)
        {
            return 0
                + xsm_headers.headerSize3(3)
                + xde_int.size(ref _value.i)
                + xde_int.size(ref _value.j)
                + xde_int.size(ref _value.k)
                ;
        }
        
        /// <summary>
        /// Writes i, j, k in order and returns the bytes written after offset. dest must have room
        /// for size bytes from offset.
        /// </summary>
        public static int serialize(byte[] dest, vector3i value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 3,offset+i);
        
            
            i+=xde_int.serialize(dest,value.i,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.j,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.k,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// Reads i, j, k into an existing, non-null instance. The header count in x0 only advances
        /// i and is not compared with 3.
        /// </summary>
        public static int deserialize(byte[] src, ref vector3i _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_int.deserialize(src,ref _value.i,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.j,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.k,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route: a three-entry header, then each coordinate sent through Registry as int.
        /// </summary>
        public void Write(System.IO.Stream dest, vector3i value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3,dest);
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.i);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.j);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.k);
        }

        /// <summary>
        /// Discards the header count and fills the three coordinates of the given instance in write
        /// order.
        /// </summary>
        public void Read(System.IO.Stream src, ref vector3i value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.i);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.j);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.k);
        }
        
        /// <summary>
        /// All three checks test xde_int.fixedSize, so the result equals that single flag.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public vector3i DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// All coordinates start at xde_int's default.
        /// </summary>
        public static vector3i default_value() {
            return new vector3i() {
              i=xde_int.default_value(),
              j=xde_int.default_value(),
              k=xde_int.default_value() };
        }
        
        /// <summary>
        /// Three independent random coordinates from xde_int.
        /// </summary>
        public static vector3i random_value() {
            return new vector3i() {
            
              i=xde_int.random_value(),
            
              j=xde_int.random_value(),
            
              k=xde_int.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// An unboxed 2d representation of int
    /// </summary>
    public class fixed_vector2i 
    {
        /// <summary>
        /// The coordinates are uint, and the serializer below encodes them through xde_uint32.
        /// </summary>
        public uint i;
        public uint j;

        /// <summary>
        /// Matches when other is a fixed_vector2i with equal i and j.
        /// </summary>
        public override bool Equals(object other) {
            return other is fixed_vector2i
                && this.i.Equals(((fixed_vector2i)other).i)
                && this.j.Equals(((fixed_vector2i)other).j)
                ;
        }

        /// <summary>
        /// XOR of both coordinates. uint.GetHashCode yields the same bits as the value, so swapped
        /// pairs such as (4,9) and (9,4) collide.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.i.GetHashCode()
                ^ this.j.GetHashCode()
                ;
        }

        /// <summary>
        /// Casting to object keeps the null checks from re-entering this operator. Two nulls
        /// compare equal, and one null compares unequal.
        /// </summary>
        public static bool operator ==(fixed_vector2i left, fixed_vector2i right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.i==right.i
                &&left.j==right.j
                ;
        }

        public static bool operator !=(fixed_vector2i left, fixed_vector2i right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for fixed_vector2i, encoded as a two-entry array of uint values i then j.
    /// </summary>
    public class xde_fixed_vector2i:almedor.serialization.msgpack.ISerializer<fixed_vector2i> 
    {
                                
        /// <summary>
        /// Two-entry header plus each coordinate's xde_uint32 size, taken from the actual values.
        /// </summary>
        public static int size(ref fixed_vector2i _value)
        {
            return 0
                + xsm_headers.headerSize3(2)
                + xde_uint32.size(ref _value.i)
                + xde_uint32.size(ref _value.j)
                ;
        }
        
        /// <summary>
        /// Writes i then j after a two-entry header and returns the bytes written. This is also the
        /// element layout inside any list of fixed_vector2i.
        /// </summary>
        public static int serialize(byte[] dest, fixed_vector2i value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 2,offset+i);
        
            
            i+=xde_uint32.serialize(dest,value.i,offset+i);
            
        
            
            i+=xde_uint32.serialize(dest,value.j,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// Fills i and j of an existing, non-null instance. The header count is read only to skip
        /// past it.
        /// </summary>
        public static int deserialize(byte[] src, ref fixed_vector2i _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_uint32.deserialize(src,ref _value.i,offset+i);
              
        
            
            i+=xde_uint32.deserialize(src,ref _value.j,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route with the same two-entry layout, each coordinate sent through Registry as
        /// uint.
        /// </summary>
        public void Write(System.IO.Stream dest, fixed_vector2i value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2,dest);
            almedor.serialization.msgpack.Registry.Write<uint>(dest,value.i);
        
            almedor.serialization.msgpack.Registry.Write<uint>(dest,value.j);
        
        }

        /// <summary>
        /// Discards the header count, then reads i and j into the given instance in write order.
        /// </summary>
        public void Read(System.IO.Stream src, ref fixed_vector2i value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<uint>(src,ref value.i);
        
            almedor.serialization.msgpack.Registry.Read<uint>(src,ref value.j);
        }
        
        /// <summary>
        /// Both fields are uint, so the result is just xde_uint32.fixedSize.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_uint32.fixedSize)
                    return false;
            
                if(!xde_uint32.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public fixed_vector2i DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// Both coordinates take xde_uint32's default.
        /// </summary>
        public static fixed_vector2i default_value() {
            return new fixed_vector2i() {
              i=xde_uint32.default_value(),
              j=xde_uint32.default_value() };
        }
        
        /// <summary>
        /// Each coordinate is an independent xde_uint32 random value.
        /// </summary>
        public static fixed_vector2i random_value() {
            return new fixed_vector2i() {
            
              i=xde_uint32.random_value(),
            
              j=xde_uint32.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// An unboxed 3d representation of int
    /// </summary>
    public class fixed_vector3i 
    {
        public uint i;
        public uint j;
        public uint k;

        /// <summary>
        /// Matches when other is a fixed_vector3i and i, j and k are all equal.
        /// </summary>
        public override bool Equals(object other) {
            return other is fixed_vector3i
                && this.i.Equals(((fixed_vector3i)other).i)
                && this.j.Equals(((fixed_vector3i)other).j)
                && this.k.Equals(((fixed_vector3i)other).k)
                ;
        }

        /// <summary>
        /// XOR of the three uint coordinates. Equal vectors share a hash, while permutations of the
        /// same numbers collide.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.i.GetHashCode()
                ^ this.j.GetHashCode()
                ^ this.k.GetHashCode()
                ;
        }

        /// <summary>
        /// Reference casts avoid recursion. Two nulls are equal, one null is unequal, otherwise all
        /// three coordinates must match.
        /// </summary>
        public static bool operator ==(fixed_vector3i left, fixed_vector3i right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.i==right.i
                &&left.j==right.j
                &&left.k==right.k
                ;
        }

        public static bool operator !=(fixed_vector3i left, fixed_vector3i right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for fixed_vector3i, encoded as a three-entry array of uint values i, j, k.
    /// </summary>
    public class xde_fixed_vector3i:almedor.serialization.msgpack.ISerializer<fixed_vector3i> 
    {
                                
        /// <summary>
        /// Three-entry header plus each coordinate's xde_uint32 size.
        /// </summary>
        public static int size(ref fixed_vector3i _value)
        {
            return 0
                + xsm_headers.headerSize3(3)
                + xde_uint32.size(ref _value.i)
                + xde_uint32.size(ref _value.j)
                + xde_uint32.size(ref _value.k)
                ;
        }
        
        /// <summary>
        /// Writes i, j, k in order after a three-entry header and returns the total bytes written
        /// after offset.
        /// </summary>
        public static int serialize(byte[] dest, fixed_vector3i value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 3,offset+i);
        
            
            i+=xde_uint32.serialize(dest,value.i,offset+i);
            
        
            
            i+=xde_uint32.serialize(dest,value.j,offset+i);
            
        
            
            i+=xde_uint32.serialize(dest,value.k,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// Reads i, j, k into an existing, non-null instance. x0 only moves past the header.
        /// </summary>
        public static int deserialize(byte[] src, ref fixed_vector3i _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_uint32.deserialize(src,ref _value.i,offset+i);
              
        
            
            i+=xde_uint32.deserialize(src,ref _value.j,offset+i);
              
        
            
            i+=xde_uint32.deserialize(src,ref _value.k,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route mirroring serialize: a three-entry header, then three uint writes through
        /// Registry.
        /// </summary>
        public void Write(System.IO.Stream dest, fixed_vector3i value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(3,dest);
            almedor.serialization.msgpack.Registry.Write<uint>(dest,value.i);
        
            almedor.serialization.msgpack.Registry.Write<uint>(dest,value.j);
        
            almedor.serialization.msgpack.Registry.Write<uint>(dest,value.k);
        }

        /// <summary>
        /// Discards the header count, then reads the three coordinates in write order.
        /// </summary>
        public void Read(System.IO.Stream src, ref fixed_vector3i value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<uint>(src,ref value.i);
        
            almedor.serialization.msgpack.Registry.Read<uint>(src,ref value.j);
        
            almedor.serialization.msgpack.Registry.Read<uint>(src,ref value.k);
        }
        
        /// <summary>
        /// Every field is uint, so this equals xde_uint32.fixedSize.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_uint32.fixedSize)
                    return false;
            
                if(!xde_uint32.fixedSize)
                    return false;
            
                if(!xde_uint32.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public fixed_vector3i DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// All coordinates start at xde_uint32's default.
        /// </summary>
        public static fixed_vector3i default_value() {
            return new fixed_vector3i() {
              i=xde_uint32.default_value(),
              j=xde_uint32.default_value(),
              k=xde_uint32.default_value() };
        }
        
        /// <summary>
        /// Three independent random uint coordinates.
        /// </summary>
        public static fixed_vector3i random_value() {
            return new fixed_vector3i() {
            
              i=xde_uint32.random_value(),
            
              j=xde_uint32.random_value(),
            
              k=xde_uint32.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// Generated struct frame_stats
    /// </summary>
    public class frame_stats 
    {
        public int integration_status;
        public float integrate_time;
        public float publish_time;
        public float subscribe_time;
        public int frame_size;
        public float client_mbps;
        public float wait_time;
        public int num_runtime_operations;
        public int num_integration_steps;

        /// <summary>
        /// Uses float.Equals for the float fields, which treats NaN as equal to NaN. operator ==
        /// below uses float ==, where NaN never equals NaN, so for a record holding NaN timings
        /// Equals can return true while == returns false.
        /// </summary>
        public override bool Equals(object other) {
            return other is frame_stats
                && this.integration_status.Equals(((frame_stats)other).integration_status)
                && this.integrate_time.Equals(((frame_stats)other).integrate_time)
                && this.publish_time.Equals(((frame_stats)other).publish_time)
                && this.subscribe_time.Equals(((frame_stats)other).subscribe_time)
                && this.frame_size.Equals(((frame_stats)other).frame_size)
                && this.client_mbps.Equals(((frame_stats)other).client_mbps)
                && this.wait_time.Equals(((frame_stats)other).wait_time)
                && this.num_runtime_operations.Equals(((frame_stats)other).num_runtime_operations)
                && this.num_integration_steps.Equals(((frame_stats)other).num_integration_steps)
                ;
        }

        /// <summary>
        /// XOR of all nine field hashes. It agrees with Equals for equal records, but unrelated
        /// records can collide because XOR ignores which field a value came from.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.integration_status.GetHashCode()
                ^ this.integrate_time.GetHashCode()
                ^ this.publish_time.GetHashCode()
                ^ this.subscribe_time.GetHashCode()
                ^ this.frame_size.GetHashCode()
                ^ this.client_mbps.GetHashCode()
                ^ this.wait_time.GetHashCode()
                ^ this.num_runtime_operations.GetHashCode()
                ^ this.num_integration_steps.GetHashCode()
                ;
        }

        /// <summary>
        /// Reference casts keep the null checks from recursing. After that, the fields are compared
        /// with == one by one, with the float NaN behaviour noted on Equals.
        /// </summary>
        public static bool operator ==(frame_stats left, frame_stats right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.integration_status==right.integration_status
                &&left.integrate_time==right.integrate_time
                &&left.publish_time==right.publish_time
                &&left.subscribe_time==right.subscribe_time
                &&left.frame_size==right.frame_size
                &&left.client_mbps==right.client_mbps
                &&left.wait_time==right.wait_time
                &&left.num_runtime_operations==right.num_runtime_operations
                &&left.num_integration_steps==right.num_integration_steps
                ;
        }

        public static bool operator !=(frame_stats left, frame_stats right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for frame_stats, encoded as a nine-entry array whose positions follow the field
    /// declaration order, with ints and floats interleaved.
    /// </summary>
    public class xde_frame_stats:almedor.serialization.msgpack.ISerializer<frame_stats> 
    {
                                
        /// <summary>
        /// Nine-entry header plus the encoded size of each field, using xde_int for int fields and
        /// xde_float for float fields, in the same order serialize writes them.
        /// </summary>
        public static int size(ref frame_stats _value)
        {
            return 0
                + xsm_headers.headerSize3(9)
                + xde_int.size(ref _value.integration_status)
                + xde_float.size(ref _value.integrate_time)
                + xde_float.size(ref _value.publish_time)
                + xde_float.size(ref _value.subscribe_time)
                + xde_int.size(ref _value.frame_size)
                + xde_float.size(ref _value.client_mbps)
                + xde_float.size(ref _value.wait_time)
                + xde_int.size(ref _value.num_runtime_operations)
                + xde_int.size(ref _value.num_integration_steps)
                ;
        }
        
        /// <summary>
        /// Writes the nine fields in declaration order. Swapping two entries of the same type here
        /// would still decode without error but would put values into the wrong fields, so the
        /// order must match deserialize and Read.
        /// </summary>
        public static int serialize(byte[] dest, frame_stats value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 9,offset+i);
        
            
            i+=xde_int.serialize(dest,value.integration_status,offset+i);
            
        
            
            i+=xde_float.serialize(dest,value.integrate_time,offset+i);
            
        
            
            i+=xde_float.serialize(dest,value.publish_time,offset+i);
            
        
            
            i+=xde_float.serialize(dest,value.subscribe_time,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.frame_size,offset+i);
            
        
            
            i+=xde_float.serialize(dest,value.client_mbps,offset+i);
            
        
            
            i+=xde_float.serialize(dest,value.wait_time,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.num_runtime_operations,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.num_integration_steps,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// Reads the nine fields into an existing, non-null instance in write order. The header
        /// count is read but not compared with 9.
        /// </summary>
        public static int deserialize(byte[] src, ref frame_stats _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_int.deserialize(src,ref _value.integration_status,offset+i);
              
        
            
            i+=xde_float.deserialize(src,ref _value.integrate_time,offset+i);
              
        
            
            i+=xde_float.deserialize(src,ref _value.publish_time,offset+i);
              
        
            
            i+=xde_float.deserialize(src,ref _value.subscribe_time,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.frame_size,offset+i);
              
        
            
            i+=xde_float.deserialize(src,ref _value.client_mbps,offset+i);
              
        
            
            i+=xde_float.deserialize(src,ref _value.wait_time,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.num_runtime_operations,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.num_integration_steps,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route: a nine-entry header, then each field through Registry with its own type
        /// parameter, in the same order as serialize.
        /// </summary>
        public void Write(System.IO.Stream dest, frame_stats value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(9,dest);
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.integration_status);
        
            almedor.serialization.msgpack.Registry.Write<float>(dest,value.integrate_time);
        
            almedor.serialization.msgpack.Registry.Write<float>(dest,value.publish_time);
        
            almedor.serialization.msgpack.Registry.Write<float>(dest,value.subscribe_time);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.frame_size);
        
            almedor.serialization.msgpack.Registry.Write<float>(dest,value.client_mbps);
        
            almedor.serialization.msgpack.Registry.Write<float>(dest,value.wait_time);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.num_runtime_operations);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.num_integration_steps);
        }

        /// <summary>
        /// Discards the header count and reads each field back in write order, using the same type
        /// parameter as Write.
        /// </summary>
        public void Read(System.IO.Stream src, ref frame_stats value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.integration_status);
        
            almedor.serialization.msgpack.Registry.Read<float>(src,ref value.integrate_time);
        
            almedor.serialization.msgpack.Registry.Read<float>(src,ref value.publish_time);
        
            almedor.serialization.msgpack.Registry.Read<float>(src,ref value.subscribe_time);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.frame_size);
        
            almedor.serialization.msgpack.Registry.Read<float>(src,ref value.client_mbps);
        
            almedor.serialization.msgpack.Registry.Read<float>(src,ref value.wait_time);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.num_runtime_operations);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.num_integration_steps);
        }
        
        /// <summary>
        /// Checks each field's serializer in turn and stops at the first variable-size one. Given
        /// the field types, the result is true only when both xde_int and xde_float report fixed
        /// size.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_float.fixedSize)
                    return false;
            
                if(!xde_float.fixedSize)
                    return false;
            
                if(!xde_float.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_float.fixedSize)
                    return false;
            
                if(!xde_float.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public frame_stats DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// Every statistic starts at the default value of its int or float serializer.
        /// </summary>
        public static frame_stats default_value() {
            return new frame_stats() {
              integration_status=xde_int.default_value(),
              integrate_time=xde_float.default_value(),
              publish_time=xde_float.default_value(),
              subscribe_time=xde_float.default_value(),
              frame_size=xde_int.default_value(),
              client_mbps=xde_float.default_value(),
              wait_time=xde_float.default_value(),
              num_runtime_operations=xde_int.default_value(),
              num_integration_steps=xde_int.default_value() };
        }
        
        /// <summary>
        /// Each field is drawn independently from its serializer's random_value.
        /// </summary>
        public static frame_stats random_value() {
            return new frame_stats() {
            
              integration_status=xde_int.random_value(),
            
              integrate_time=xde_float.random_value(),
            
              publish_time=xde_float.random_value(),
            
              subscribe_time=xde_float.random_value(),
            
              frame_size=xde_int.random_value(),
            
              client_mbps=xde_float.random_value(),
            
              wait_time=xde_float.random_value(),
            
              num_runtime_operations=xde_int.random_value(),
            
              num_integration_steps=xde_int.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// Generated struct integration_result
    /// </summary>
    public class integration_result 
    {
        /// <summary>
        /// Raw bytes, encoded through xde_bin.
        /// </summary>
        public byte[] scene_state;
        public int compression_level;
        /// <summary>
        /// The two bounding-box vectors are UnityEngine.Vector3 values, encoded through
        /// xde_vector3f.
        /// </summary>
        public UnityEngine.Vector3 bounding_box_min;
        public UnityEngine.Vector3 bounding_box_size;
        public frame_stats stats;

        /// <summary>
        /// Calls Equals on scene_state and stats, so both must be non-null. For the byte array this
        /// is reference equality, so two results whose scene_state arrays hold identical bytes but
        /// are distinct arrays compare unequal. The vectors use Vector3.Equals, which compares
        /// exactly.
        /// </summary>
        public override bool Equals(object other) {
            return other is integration_result
                && this.scene_state.Equals(((integration_result)other).scene_state)
                && this.compression_level.Equals(((integration_result)other).compression_level)
                && this.bounding_box_min.Equals(((integration_result)other).bounding_box_min)
                && this.bounding_box_size.Equals(((integration_result)other).bounding_box_size)
                && this.stats.Equals(((integration_result)other).stats)
                ;
        }

        /// <summary>
        /// XOR of the field hashes. scene_state contributes a reference-based hash, and scene_state
        /// and stats must be non-null.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ this.scene_state.GetHashCode()
                ^ this.compression_level.GetHashCode()
                ^ this.bounding_box_min.GetHashCode()
                ^ this.bounding_box_size.GetHashCode()
                ^ this.stats.GetHashCode()
                ;
        }

        /// <summary>
        /// scene_state is compared by reference. The vectors use Unity's Vector3 ==, which accepts
        /// nearly equal vectors, while Equals does not. stats uses frame_stats ==, which compares
        /// fields. So == and Equals can give different answers for the same pair.
        /// </summary>
        public static bool operator ==(integration_result left, integration_result right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&left.scene_state==right.scene_state
                &&left.compression_level==right.compression_level
                &&left.bounding_box_min==right.bounding_box_min
                &&left.bounding_box_size==right.bounding_box_size
                &&left.stats==right.stats
                ;
        }

        public static bool operator !=(integration_result left, integration_result right) {
            return !(left==right);
        }

    }

    /// <summary>
    /// Serializer for integration_result, encoded as a five-entry array whose last entry is a
    /// nested nine-entry frame_stats array.
    /// </summary>
    public class xde_integration_result:almedor.serialization.msgpack.ISerializer<integration_result> 
    {
                                
        /// <summary>
        /// Five-entry header plus the sizes of the binary blob, the int, both vectors and the
        /// nested frame_stats record. The nested record's own header is counted inside
        /// xde_frame_stats.size.
        /// </summary>
        public static int size(ref integration_result _value)
        {
            return 0
                + xsm_headers.headerSize3(5)
                + xde_bin.size(ref _value.scene_state)
                + xde_int.size(ref _value.compression_level)
                + xde_vector3f.size(ref _value.bounding_box_min)
                + xde_vector3f.size(ref _value.bounding_box_size)
                + xde_frame_stats.size(ref _value.stats)
                ;
        }
        
        /// <summary>
        /// Writes the five fields in declaration order, delegating the nested statistics to
        /// xde_frame_stats.serialize at the running offset. The return value includes the nested
        /// record's bytes.
        /// </summary>
        public static int serialize(byte[] dest, integration_result value, int offset) {
            int i=0;
            i+=serializeArrayHeader(dest, 5,offset+i);
        
            
            i+=xde_bin.serialize(dest,value.scene_state,offset+i);
            
        
            
            i+=xde_int.serialize(dest,value.compression_level,offset+i);
            
        
            
            i+=xde_vector3f.serialize(dest,value.bounding_box_min,offset+i);
            
        
            
            i+=xde_vector3f.serialize(dest,value.bounding_box_size,offset+i);
            
        
            
            i+=xde_frame_stats.serialize(dest,value.stats,offset+i);
            
        
            return i;
        }
        
        /// <summary>
        /// Reads the five fields in write order. Because xde_frame_stats.deserialize writes fields
        /// through the stats reference, _value.stats must already point to an instance, as
        /// default_value ensures. xde_bin.deserialize receives scene_state by ref and may replace
        /// the array.
        /// </summary>
        public static int deserialize(byte[] src, ref integration_result _value, int offset) {
            int i=0;
            
            int x0=0;
            i+=xsm_headers.deserializeArrayHeader(src,offset+i,ref x0);
        
            
            
            i+=xde_bin.deserialize(src,ref _value.scene_state,offset+i);
              
        
            
            i+=xde_int.deserialize(src,ref _value.compression_level,offset+i);
              
        
            
            i+=xde_vector3f.deserialize(src,ref _value.bounding_box_min,offset+i);
              
        
            
            i+=xde_vector3f.deserialize(src,ref _value.bounding_box_size,offset+i);
              
        
            
            i+=xde_frame_stats.deserialize(src,ref _value.stats,offset+i);
              
        
            return i;
        }
        
        
        /// <summary>
        /// Stream route: a five-entry header, then each field through Registry, whose frame_stats
        /// entry writes the nested nine-entry record.
        /// </summary>
        public void Write(System.IO.Stream dest, integration_result value) {
            almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(5,dest);
            almedor.serialization.msgpack.Registry.Write<byte[]>(dest,value.scene_state);
        
            almedor.serialization.msgpack.Registry.Write<int>(dest,value.compression_level);
        
            almedor.serialization.msgpack.Registry.Write<UnityEngine.Vector3>(dest,value.bounding_box_min);
        
            almedor.serialization.msgpack.Registry.Write<UnityEngine.Vector3>(dest,value.bounding_box_size);
        
            almedor.serialization.msgpack.Registry.Write<frame_stats>(dest,value.stats);
        }

        /// <summary>
        /// Discards the header count and reads each field back by reference, in the same order and
        /// with the same type parameters as Write.
        /// </summary>
        public void Read(System.IO.Stream src, ref integration_result value) {
            almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
            almedor.serialization.msgpack.Registry.Read<byte[]>(src,ref value.scene_state);
        
            almedor.serialization.msgpack.Registry.Read<int>(src,ref value.compression_level);
        
            almedor.serialization.msgpack.Registry.Read<UnityEngine.Vector3>(src,ref value.bounding_box_min);
        
            almedor.serialization.msgpack.Registry.Read<UnityEngine.Vector3>(src,ref value.bounding_box_size);
        
            almedor.serialization.msgpack.Registry.Read<frame_stats>(src,ref value.stats);
        }
        
        /// <summary>
        /// Checks each field's serializer and returns false at the first variable-size one. The
        /// nested record contributes its own combined answer from xde_frame_stats.fixedSize.
        /// </summary>
        public static bool fixedSize {
            get {
                if(!xde_bin.fixedSize)
                    return false;
            
                if(!xde_int.fixedSize)
                    return false;
            
                if(!xde_vector3f.fixedSize)
                    return false;
            
                if(!xde_vector3f.fixedSize)
                    return false;
            
                if(!xde_frame_stats.fixedSize)
                    return false;
            
                return true;
            }
        }
        
        public integration_result DefaultValue() {
            return default_value();
        }
        
        /// <summary>
        /// Builds a complete instance, including a default frame_stats, so deserialize can fill the
        /// nested record in place.
        /// </summary>
        public static integration_result default_value() {
            return new integration_result() {
              scene_state=xde_bin.default_value(),
              compression_level=xde_int.default_value(),
              bounding_box_min=xde_vector3f.default_value(),
              bounding_box_size=xde_vector3f.default_value(),
              stats=xde_frame_stats.default_value() };
        }
        
        /// <summary>
        /// Each field, including a whole nested statistics record, comes from its own serializer's
        /// random_value.
        /// </summary>
        public static integration_result random_value() {
            return new integration_result() {
            
              scene_state=xde_bin.random_value(),
            
              compression_level=xde_int.random_value(),
            
              bounding_box_min=xde_vector3f.random_value(),
            
              bounding_box_size=xde_vector3f.random_value(),
            
              stats=xde_frame_stats.random_value(),
            
            };
        }
        
    }

    /// <summary>
    /// Generated struct mesh_batch
    /// </summary>
    public class mesh_batch 
    {
        /// <summary>
        /// Positions, with edges and triangles stored as unsigned index pairs and triples.
        /// </summary>
        public XSMList<Vector3d> vertices;
        public XSMList<fixed_vector2i> edges;
        public XSMList<fixed_vector3i> triangles;

        /// <summary>
        /// Compares the three lists element by element with each element type's default equality:
        /// fixed_vector2i and fixed_vector3i use their overridden Equals. SequenceEqual throws if
        /// any of the six lists is null.
        /// </summary>
        public override bool Equals(object other) {
            return other is mesh_batch
                && this.vertices.SequenceEqual(((mesh_batch)other).vertices)
                && this.edges.SequenceEqual(((mesh_batch)other).edges)
                && this.triangles.SequenceEqual(((mesh_batch)other).triangles)
                ;
        }

        /// <summary>
        /// Combines the three order-sensitive list hashes by XOR, so batches that are equal under
        /// Equals hash the same.
        /// </summary>
        public override int GetHashCode() {
            return 0
                ^ SequenceHash(this.vertices)
                ^ SequenceHash(this.edges)
                ^ SequenceHash(this.triangles)
                ;
        }

        /// <summary>
        /// Order-sensitive hash: start at 17, then multiply by 31 and add each element's hash.
        /// Overflow wraps because of unchecked. For element hashes 1 then 2 it gives 17*31+1=528,
        /// then 528*31+2=16370. An empty list gives 17, and null elements contribute 0 through
        /// EqualityComparer.Default.
        /// </summary>
        private static int SequenceHash<T>(System.Collections.Generic.IEnumerable<T> items) {
            unchecked {
                int h=17;
                foreach (T item in items) {
                    h=h*31+System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(item);
                }
                return h;
            }
        }

        /// <summary>
        /// Unlike Equals, this compares the list references themselves. Two batches holding
        /// separate lists with identical contents are unequal under == but equal under Equals. Two
        /// nulls are equal, and one null is unequal.
        /// </summary>
        public static bool operator ==(mesh_batch left, mesh_batch right) {
            if ((object)left==null) {
                return (object)right==null;
            }

            if ((object)right==null) {
                return false;
            }

            return true
                &&(object)left.vertices==(object)right.vertices
                &&(object)left.edges==(object)right.edges
                &&(object)left.triangles==(object)right.triangles
                ;
        }

        /// <summary>
        /// Negation of ==, so it also judges by list identity, not contents.
        /// </summary>
        public static bool operator !=(mesh_batch left, mesh_batch right) {
            return !(left==right);
        }

    }
}
