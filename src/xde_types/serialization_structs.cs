/*
 * Encodes and decodes small composite values (a list of long references, a list of strings, and
 * pairs built from ints, longs, doubles, strings, displacements and double vectors) in a
 * MessagePack-style array layout, and gives the value types field-by-field equality. Each xde_*
 * serializer has static size, serialize and deserialize methods that work on a byte array at an
 * explicit offset and return a byte count. It also has instance Write and Read methods that work
 * on a Stream through Registry. Element and field encoding is handed to per-type serializers such
 * as xde_int, xde_string and xde_ref. Vectors are written as a one-element outer array wrapping
 * the element array, and pairs as a two-element array. size gives the byte count that serialize
 * fills, and fixedSize lets an enclosing container multiply one element's size instead of summing
 * every element.
 */
using System.Linq;

namespace xde_types
{

/// <summary>
/// Serializer for vector_ref. The wire form is an array of length 1 whose single item is the array
/// of references, each encoded by xde_ref.
/// </summary>
public class xde_vector_ref: almedor.serialization.msgpack.ISerializer<vector_ref>
{

/// <summary>
/// Adds the wrapper header, then, when data is non-null, the count header and the element sizes. A
/// null list counts as the wrapper header alone, and an empty list adds only the inner header.
/// </summary>
public static int size(ref vector_ref _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
   if (_value .data != null)
   {
      d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value .data .Count);
      if ( _value .data .Count>0)
      {
         // When every reference encodes to the same width, the first element's size times Count
         // replaces the loop. For example, 4 elements of width w give 4*w bytes.
         if (xde_ref .fixedSize )
         {
            // size takes its argument by ref, so the element is passed through a local.
            long element = _value .data [0];
            d += _value .data.Count*  xde_ref .size (ref element);
         } else {
            for (int i = 0; i< _value .data .Count; i++)
            {
               long item = _value .data [i];
               d += xde_ref .size (ref item);
            }
         }
      }
   }
   return d;
}


/// <summary>
/// Writes the wrapper header, the count header, then each element at offset + d, and returns the
/// total bytes written so the caller can advance its own position. data must be non-null because
/// its Count is read directly. dest needs the room past offset that size reports.
/// </summary>
public static int  serialize(byte[] dest,  vector_ref value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + d);
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value .data .Count, offset + d);
   for (int i = 0; i< value .data .Count; i++)
   {
      // d grows after each element, so the next one starts exactly where this one ended.
      d +=  xde_ref .serialize (dest, value .data [i], offset + d);
   }
   return d;
}

/// <summary>
/// Reads back the layout that serialize writes and returns the bytes consumed. It reuses the list
/// already in _value where it can, so decoding repeatedly into the same value does not allocate a
/// new list each time.
/// </summary>
public static int deserialize(byte[] src, ref vector_ref _value, int offset)
{
   int d = 0;
   int header = 0;
   // The outer header is read only to step past it, and its length is not checked.
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   int count = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref count);
   // With no list yet, one is created with capacity count, and each slot below count is seeded
   // with a default reference before Count is set. This way every slot holds a value before it is
   // decoded in place.
   if(_value .data ==null)
   {
      _value .data = new XSMList<long>( count);
      for (int i = 0; i< count; i++)
      {
         _value .data[ i] =  xde_ref .default_value ();
      }
   } else if ( _value .data .Capacity < count)
   {
      // A list whose capacity is below count is grown, and only the slots from the old capacity
      // upward are seeded. Lower slots keep their old contents until the decode loop overwrites
      // them. Example: capacity 2 and count 5 give capacity 5, with slots 2, 3 and 4 seeded.
      int oldCapacity = _value .data .Capacity ;
      _value .data .Capacity = count;
      for (int i = oldCapacity; i< count; i++)
      {
         _value .data[ i] =  xde_ref .default_value ();
      }
   }
      // Count is set before decoding because the loop writes through Data by ref. A smaller count
      // shortens the list but leaves its capacity as it was.
      _value .data .Count = count;
   for (int i = 0; i< count; i++)
   {
      // Each element is decoded straight into the backing storage by ref rather than into a copy
      // that is then stored.
      d +=  xde_ref .deserialize (src, ref _value .data .Data [i], offset + d);
   }
   return d;
}

/// <summary>
/// Stream form of the same layout: a wrapper header of length 1, then the whole list handed to
/// Registry, which writes the inner array.
/// </summary>
public void Write(System.IO.Stream dest, vector_ref value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
   almedor.serialization.msgpack.Registry.Write<XSMList<long>>(dest, value.data);
}

/// <summary>
/// Consumes the wrapper header without checking its length, then has Registry fill value.data.
/// Because the field is passed by ref, Registry can replace the list itself.
/// </summary>
public void Read(System.IO.Stream src, ref vector_ref value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<XSMList<long>>(src, ref value.data);
}


/// <summary>
/// Always false, because the encoded length grows with the element count. Containers of vectors
/// therefore size each instance separately.
/// </summary>
public static bool fixedSize
{
   get
   {
      return false;
   }
}

/// <summary>
/// Instance entry point that returns the same value as the static default_value.
/// </summary>
public vector_ref DefaultValue()
{
   return default_value();
}

/// <summary>
/// The default is an empty, non-null list, so serialize, which reads Count directly, accepts it.
/// Its size is the wrapper header plus an empty inner header.
/// </summary>
public static  vector_ref default_value()
{
   return new  vector_ref { data = new XSMList<long>(), };

}

/// <summary>
/// Always builds exactly three elements, each from xde_ref.random_value.
/// </summary>
public static  vector_ref random_value()
{
   vector_ref result = new  vector_ref();
   int count = 3;
   result .data = new XSMList<long>(count);
   for (int i = 0; i< count; i++)
   {
      result .data.Add( xde_ref .random_value ());
   }
   return result;
}

}


/// <summary>
/// List of strings whose equality is decided by the elements in order, not by which list instance
/// is held.
/// </summary>
public class vector_string
{
  public XSMList<string> data;

   /// <summary>
   /// Equal when d is a vector_string whose list holds the same strings in the same order. The
   /// strings are compared with the default string equality, which is ordinal and case-sensitive,
   /// and any d of another type, null included, gives false.
   /// </summary>
   public override bool Equals(object d)
   {
      return ( d is vector_string) && data.SequenceEqual(((vector_string)d).data);
   }

   /// <summary>
   /// XOR with zero on both sides leaves the value unchanged, so the result is simply the list's
   /// own GetHashCode.
   /// </summary>
   public override int GetHashCode()
   {
      return 0^data.GetHashCode()^0;
   }

   /// <summary>
   /// Two nulls compare equal and a single null compares unequal. The casts to object keep these
   /// checks from calling this operator again.
   /// </summary>
   public static bool operator ==(vector_string l, vector_string r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // The same list instance, including both lists being null, is equal at once. Otherwise both
      // lists must be non-null and match element by element. The trailing true does not change the
      // result.
      return   ((object)l .data== (object)r .data || (l .data != null && r .data != null && l .data.SequenceEqual(r .data))) &&true;
   }

   /// <summary>
   /// Defined as the negation of ==, so the two operators always give opposite answers.
   /// </summary>
   public static bool operator !=(vector_string l, vector_string r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Same wire layout as xde_vector_ref, a one-element wrapper around the element array, with each
/// string encoded by xde_string.
/// </summary>
public class xde_vector_string: almedor.serialization.msgpack.ISerializer<vector_string>
{

/// <summary>
/// Wrapper header, plus the count header and each string's size when data is non-null. The per-item
/// loop runs whenever xde_string.fixedSize is false.
/// </summary>
public static int size(ref vector_string _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(1);
   if (_value .data != null)
   {
      d += almedor.serialization.msgpack.xsm_headers.headerSize3(_value .data .Count);
      if ( _value .data .Count>0)
      {
         if (xde_string .fixedSize )
         {
            string element = _value .data [0];
            // Shortcut taken only if xde_string reports a fixed size: first element's size times
            // Count.
            d += _value .data.Count*  xde_string .size (ref element);
         } else {
            for (int i = 0; i< _value .data .Count; i++)
            {
               string item = _value .data [i];
               d += xde_string .size (ref item);
            }
         }
      }
   }
   return d;
}


/// <summary>
/// Returns the bytes written: wrapper header, count header, then each string at the running
/// position. data must be non-null, since Count is read without a check.
/// </summary>
public static int  serialize(byte[] dest,  vector_string value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 1, offset + d);
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest,value .data .Count, offset + d);
   for (int i = 0; i< value .data .Count; i++)
   {
      d +=  xde_string .serialize (dest, value .data [i], offset + d);
   }
   return d;
}

/// <summary>
/// Mirror of serialize. The wrapper length is skipped unchecked, and count decides how many strings
/// are decoded into the reused or newly created list.
/// </summary>
public static int deserialize(byte[] src, ref vector_string _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   int count = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref count);
   if(_value .data ==null)
   {
      // A new list gets capacity count, and each slot below count is seeded with the default
      // string before Count is set.
      _value .data = new XSMList<string>( count);
      for (int i = 0; i< count; i++)
      {
         _value .data[ i] =  xde_string .default_value ();
      }
   } else if ( _value .data .Capacity < count)
   {
      // Growing keeps the existing slots and seeds only the slots from the old capacity up to
      // count.
      int oldCapacity = _value .data .Capacity ;
      _value .data .Capacity = count;
      for (int i = oldCapacity; i< count; i++)
      {
         _value .data[ i] =  xde_string .default_value ();
      }
   }
      // Set before the loop so every index below count is inside the list when it is written by
      // ref. Any surplus capacity is left in place.
      _value .data .Count = count;
   for (int i = 0; i< count; i++)
   {
      // Decodes into the slot by ref, so xde_string.deserialize can assign the new string directly
      // into the list's storage.
      d +=  xde_string .deserialize (src, ref _value .data .Data [i], offset + d);
   }
   return d;
}

/// <summary>
/// Writes a wrapper header of length 1, then lets Registry write the string list as the inner
/// array.
/// </summary>
public void Write(System.IO.Stream dest, vector_string value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(1, dest);
   almedor.serialization.msgpack.Registry.Write<XSMList<string>>(dest, value.data);
}

/// <summary>
/// Skips the wrapper header without checking its length, then has Registry read into value.data by
/// ref.
/// </summary>
public void Read(System.IO.Stream src, ref vector_string value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<XSMList<string>>(src, ref value.data);
}


/// <summary>
/// Always false: a vector's encoding depends on how many strings it holds.
/// </summary>
public static bool fixedSize
{
   get
   {
      return false;
   }
}

public vector_string DefaultValue()
{
   return default_value();
}

/// <summary>
/// An empty, non-null list, which serialize and equality can both use.
/// </summary>
public static  vector_string default_value()
{
   return new  vector_string { data = new XSMList<string>(), };

}

/// <summary>
/// Always three strings, each from xde_string.random_value.
/// </summary>
public static  vector_string random_value()
{
   vector_string result = new  vector_string();
   int count = 3;
   result .data = new XSMList<string>(count);
   for (int i = 0; i< count; i++)
   {
      result .data.Add( xde_string .random_value ());
   }
   return result;
}

}


/// <summary>
/// Pairs an int with a displacement and compares them field by field.
/// </summary>
public class pair_int_Displacementd
{
  public int first;
  public xde.unity.math.Displacementd second;

   /// <summary>
   /// Compares first with int.Equals and second with Displacementd's Equals. A d of another type,
   /// null included, gives false.
   /// </summary>
   public override bool Equals(object d)
   {
      return ( d is pair_int_Displacementd) && first .Equals(((pair_int_Displacementd)d).first) && second.Equals(((pair_int_Displacementd)d).second);
   }

   /// <summary>
   /// XOR of the two field hashes. Pairs with equal fields hash alike, which is what Equals needs.
   /// </summary>
   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   /// <summary>
   /// Null handling is the same as in vector_string. Otherwise first is compared as ints and second
   /// with the == that applies to Displacementd.
   /// </summary>
   public static bool operator ==(pair_int_Displacementd l, pair_int_Displacementd r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_int_Displacementd l, pair_int_Displacementd r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Encodes the pair as a two-element array: a header of length 2, then first through xde_int, then
/// second through xde_displacementd. deserialize and Read depend on that order.
/// </summary>
public class xde_pair_int_Displacementd: almedor.serialization.msgpack.ISerializer<pair_int_Displacementd>
{

/// <summary>
/// Header for two items plus each field's encoded size, counted in the same order serialize writes
/// them.
/// </summary>
public static int size(ref pair_int_Displacementd _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_int .size (ref _value .first);
   d +=  xde_displacementd .size (ref _value .second);
   return d;
}


/// <summary>
/// Returns bytes written. For example, at offset 10 with an h-byte header, first starts at 10+h and
/// second starts right after first's bytes.
/// </summary>
public static int  serialize(byte[] dest,  pair_int_Displacementd value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_int .serialize (dest, value .first, offset + d);
   d +=  xde_displacementd .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Decodes positionally into the existing object, so _value must already be non-null. The header
/// length is read only to step past it.
/// </summary>
public static int deserialize(byte[] src, ref pair_int_Displacementd _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_int .deserialize (src, ref _value .first, offset + d);
      d +=  xde_displacementd .deserialize (src, ref _value .second, offset + d);
   return d;
}

/// <summary>
/// Stream form: header of length 2, then each field handed to Registry with its static type.
/// </summary>
public void Write(System.IO.Stream dest, pair_int_Displacementd value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<int>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<xde.unity.math.Displacementd>(dest, value.second);
}

/// <summary>
/// Reads the fields in the order Write wrote them, without checking that the header says 2.
/// </summary>
public void Read(System.IO.Stream src, ref pair_int_Displacementd value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<int>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<xde.unity.math.Displacementd>(src, ref value.second);
}


/// <summary>
/// True only when both field serializers report a fixed size. Either one being variable makes the
/// whole pair variable.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_int .fixedSize)
   {
      return false;
   }
   if (! xde_displacementd .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_int_Displacementd DefaultValue()
{
   return default_value();
}

/// <summary>
/// Each field takes its own serializer's default.
/// </summary>
public static  pair_int_Displacementd default_value()
{
   return new  pair_int_Displacementd { first = xde_int .default_value (), second = xde_displacementd .default_value (), };

}

/// <summary>
/// Each field is drawn independently from its serializer's random_value.
/// </summary>
public static  pair_int_Displacementd random_value()
{
   return new  pair_int_Displacementd { first = xde_int .random_value (), second = xde_displacementd .random_value (), };

}

}


/// <summary>
/// Pair of two ints compared field by field.
/// </summary>
public class pair_int_int
{
  public int first;
  public int second;

   public override bool Equals(object d)
   {
      return ( d is pair_int_int) && first .Equals(((pair_int_int)d).first) && second.Equals(((pair_int_int)d).second);
   }

   /// <summary>
   /// int hashes are the values themselves, so the result is first XOR second. For example, (3, 5)
   /// and (5, 3) both give 6, and (7, 7) gives 0.
   /// </summary>
   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   /// <summary>
   /// Null handling as in the other types, then plain int comparison of both fields.
   /// </summary>
   public static bool operator ==(pair_int_int l, pair_int_int r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_int_int l, pair_int_int r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array holding the ints in first, second order, both encoded by xde_int.
/// </summary>
public class xde_pair_int_int: almedor.serialization.msgpack.ISerializer<pair_int_int>
{

public static int size(ref pair_int_int _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_int .size (ref _value .first);
   d +=  xde_int .size (ref _value .second);
   return d;
}


/// <summary>
/// Header, then first, then second, each at the running offset. Returns the total written.
/// </summary>
public static int  serialize(byte[] dest,  pair_int_int value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_int .serialize (dest, value .first, offset + d);
   d +=  xde_int .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Reads the header and then both ints in order into the existing object, which must be non-null.
/// </summary>
public static int deserialize(byte[] src, ref pair_int_int _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_int .deserialize (src, ref _value .first, offset + d);
      d +=  xde_int .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_int_int value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<int>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<int>(dest, value.second);
}

/// <summary>
/// Registry reads first then second, matching Write. The header length is consumed but not checked.
/// </summary>
public void Read(System.IO.Stream src, ref pair_int_int value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<int>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<int>(src, ref value.second);
}


/// <summary>
/// Both fields use xde_int, so the result equals xde_int.fixedSize.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_int .fixedSize)
   {
      return false;
   }
   if (! xde_int .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_int_int DefaultValue()
{
   return default_value();
}

public static  pair_int_int default_value()
{
   return new  pair_int_int { first = xde_int .default_value (), second = xde_int .default_value (), };

}

public static  pair_int_int random_value()
{
   return new  pair_int_int { first = xde_int .random_value (), second = xde_int .random_value (), };

}

}


/// <summary>
/// Pair of two doubles compared field by field.
/// </summary>
public class pair_double_double
{
  public double first;
  public double second;

   /// <summary>
   /// Uses double.Equals, under which NaN equals NaN.
   /// </summary>
   public override bool Equals(object d)
   {
      return ( d is pair_double_double) && first .Equals(((pair_double_double)d).first) && second.Equals(((pair_double_double)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   /// <summary>
   /// Fields compare with the double == operator, under which NaN never equals NaN. So a pair
   /// holding NaN is Equals to a copy of itself but not == to it.
   /// </summary>
   public static bool operator ==(pair_double_double l, pair_double_double r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_double_double l, pair_double_double r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array holding both doubles in order, each encoded by xde_double.
/// </summary>
public class xde_pair_double_double: almedor.serialization.msgpack.ISerializer<pair_double_double>
{

/// <summary>
/// Header for two items plus both doubles' sizes, in serialize's order.
/// </summary>
public static int size(ref pair_double_double _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_double .size (ref _value .first);
   d +=  xde_double .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_double_double value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_double .serialize (dest, value .first, offset + d);
   d +=  xde_double .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Positional decode of both doubles into the existing object after stepping past the header.
/// </summary>
public static int deserialize(byte[] src, ref pair_double_double _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_double .deserialize (src, ref _value .first, offset + d);
      d +=  xde_double .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_double_double value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<double>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<double>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_double_double value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<double>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<double>(src, ref value.second);
}


/// <summary>
/// Both fields use xde_double, so the result equals xde_double.fixedSize.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_double .fixedSize)
   {
      return false;
   }
   if (! xde_double .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_double_double DefaultValue()
{
   return default_value();
}

public static  pair_double_double default_value()
{
   return new  pair_double_double { first = xde_double .default_value (), second = xde_double .default_value (), };

}

public static  pair_double_double random_value()
{
   return new  pair_double_double { first = xde_double .random_value (), second = xde_double .random_value (), };

}

}


/// <summary>
/// An int paired with a double, compared field by field.
/// </summary>
public class pair_int_double
{
  public int first;
  public double second;

   public override bool Equals(object d)
   {
      return ( d is pair_int_double) && first .Equals(((pair_int_double)d).first) && second.Equals(((pair_int_double)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_int_double l, pair_int_double r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // first is compared as ints and second with double ==, so a NaN in second makes == false
      // even for the same values.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_int_double l, pair_int_double r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array: first through xde_int, then second through xde_double.
/// </summary>
public class xde_pair_int_double: almedor.serialization.msgpack.ISerializer<pair_int_double>
{

public static int size(ref pair_int_double _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_int .size (ref _value .first);
   d +=  xde_double .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_int_double value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_int .serialize (dest, value .first, offset + d);
   d +=  xde_double .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Steps past the header, then decodes the int and then the double at the advancing offset.
/// </summary>
public static int deserialize(byte[] src, ref pair_int_double _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_int .deserialize (src, ref _value .first, offset + d);
      d +=  xde_double .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_int_double value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<int>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<double>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_int_double value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<int>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<double>(src, ref value.second);
}


/// <summary>
/// Fixed only when both the int and double serializers report a fixed size.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_int .fixedSize)
   {
      return false;
   }
   if (! xde_double .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_int_double DefaultValue()
{
   return default_value();
}

public static  pair_int_double default_value()
{
   return new  pair_int_double { first = xde_int .default_value (), second = xde_double .default_value (), };

}

public static  pair_int_double random_value()
{
   return new  pair_int_double { first = xde_int .random_value (), second = xde_double .random_value (), };

}

}


/// <summary>
/// A string paired with a displacement.
/// </summary>
public class pair_string_displacementd
{
  public string first;
  public xde.unity.math.Displacementd second;

   public override bool Equals(object d)
   {
      // Calls Equals on first, so first must be non-null. String comparison here is ordinal.
      return ( d is pair_string_displacementd) && first .Equals(((pair_string_displacementd)d).first) && second.Equals(((pair_string_displacementd)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_string_displacementd l, pair_string_displacementd r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // The string == operator compares contents and accepts null on either side. second is
      // compared with the == that applies to Displacementd.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_string_displacementd l, pair_string_displacementd r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array: the string through xde_string, then the displacement through
/// xde_displacementd.
/// </summary>
public class xde_pair_string_displacementd: almedor.serialization.msgpack.ISerializer<pair_string_displacementd>
{

/// <summary>
/// Header for two items plus the string's size, which depends on its contents, plus the
/// displacement's size.
/// </summary>
public static int size(ref pair_string_displacementd _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_string .size (ref _value .first);
   d +=  xde_displacementd .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_string_displacementd value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_string .serialize (dest, value .first, offset + d);
   d +=  xde_displacementd .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Decodes the string and then the displacement, in the order serialize wrote them, into the
/// existing object.
/// </summary>
public static int deserialize(byte[] src, ref pair_string_displacementd _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_string .deserialize (src, ref _value .first, offset + d);
      d +=  xde_displacementd .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_string_displacementd value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<string>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<xde.unity.math.Displacementd>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_string_displacementd value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<string>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<xde.unity.math.Displacementd>(src, ref value.second);
}


/// <summary>
/// If xde_string reports a variable size, the pair is variable whatever xde_displacementd says.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_string .fixedSize)
   {
      return false;
   }
   if (! xde_displacementd .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_string_displacementd DefaultValue()
{
   return default_value();
}

public static  pair_string_displacementd default_value()
{
   return new  pair_string_displacementd { first = xde_string .default_value (), second = xde_displacementd .default_value (), };

}

public static  pair_string_displacementd random_value()
{
   return new  pair_string_displacementd { first = xde_string .random_value (), second = xde_displacementd .random_value (), };

}

}


/// <summary>
/// A string paired with a double.
/// </summary>
public class pair_string_double
{
  public string first;
  public double second;

   public override bool Equals(object d)
   {
      // first must be non-null because Equals is called on it. second uses double.Equals, where
      // NaN equals NaN.
      return ( d is pair_string_double) && first .Equals(((pair_string_double)d).first) && second.Equals(((pair_string_double)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_string_double l, pair_string_double r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // String == compares contents and accepts nulls, and double == treats NaN as unequal to
      // everything.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_string_double l, pair_string_double r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array: the string, then the double.
/// </summary>
public class xde_pair_string_double: almedor.serialization.msgpack.ISerializer<pair_string_double>
{

public static int size(ref pair_string_double _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_string .size (ref _value .first);
   d +=  xde_double .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_string_double value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_string .serialize (dest, value .first, offset + d);
   d +=  xde_double .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Positional decode after skipping the header, so a stream written with the fields swapped would
/// be decoded wrongly.
/// </summary>
public static int deserialize(byte[] src, ref pair_string_double _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_string .deserialize (src, ref _value .first, offset + d);
      d +=  xde_double .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_string_double value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<string>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<double>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_string_double value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<string>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<double>(src, ref value.second);
}


/// <summary>
/// xde_string is checked first. If it is variable, the check on xde_double is never reached.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_string .fixedSize)
   {
      return false;
   }
   if (! xde_double .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_string_double DefaultValue()
{
   return default_value();
}

public static  pair_string_double default_value()
{
   return new  pair_string_double { first = xde_string .default_value (), second = xde_double .default_value (), };

}

public static  pair_string_double random_value()
{
   return new  pair_string_double { first = xde_string .random_value (), second = xde_double .random_value (), };

}

}


/// <summary>
/// A string paired with a vector of doubles.
/// </summary>
public class pair_string_vector_double
{
  public string first;
  public vector_double second;

   public override bool Equals(object d)
   {
      // Compares first with string.Equals, which needs a non-null first, and second with
      // vector_double's Equals.
      return ( d is pair_string_vector_double) && first .Equals(((pair_string_vector_double)d).first) && second.Equals(((pair_string_vector_double)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_string_vector_double l, pair_string_vector_double r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // first is compared with string ==. second is compared with the == that applies to
      // vector_double.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_string_vector_double l, pair_string_vector_double r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array whose second item is itself the nested encoding written by xde_vector_double.
/// </summary>
public class xde_pair_string_vector_double: almedor.serialization.msgpack.ISerializer<pair_string_vector_double>
{

/// <summary>
/// The nested vector's size is included in full, so this total grows with the vector's element
/// count.
/// </summary>
public static int size(ref pair_string_vector_double _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_string .size (ref _value .first);
   d +=  xde_vector_double .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_string_vector_double value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_string .serialize (dest, value .first, offset + d);
   d +=  xde_vector_double .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// The vector field is passed by ref to xde_vector_double.deserialize, which decodes it at the
/// offset reached after the string.
/// </summary>
public static int deserialize(byte[] src, ref pair_string_vector_double _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_string .deserialize (src, ref _value .first, offset + d);
      d +=  xde_vector_double .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_string_vector_double value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<string>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<vector_double>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_string_vector_double value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<string>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<vector_double>(src, ref value.second);
}


/// <summary>
/// Fixed only if both the string and vector serializers report a fixed size.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_string .fixedSize)
   {
      return false;
   }
   if (! xde_vector_double .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_string_vector_double DefaultValue()
{
   return default_value();
}

/// <summary>
/// Each field takes its serializer's default, so second is whatever xde_vector_double.default_value
/// builds.
/// </summary>
public static  pair_string_vector_double default_value()
{
   return new  pair_string_vector_double { first = xde_string .default_value (), second = xde_vector_double .default_value (), };

}

public static  pair_string_vector_double random_value()
{
   return new  pair_string_vector_double { first = xde_string .random_value (), second = xde_vector_double .random_value (), };

}

}


/// <summary>
/// An int paired with a string.
/// </summary>
public class pair_int_string
{
  public int first;
  public string second;

   public override bool Equals(object d)
   {
      // Calls Equals on second, the string, so second must be non-null for this method.
      return ( d is pair_int_string) && first .Equals(((pair_int_string)d).first) && second.Equals(((pair_int_string)d).second);
   }

   public override int GetHashCode()
   {
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_int_string l, pair_int_string r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // Int comparison for first, and string == for second, which compares contents and accepts
      // null.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_int_string l, pair_int_string r)
   {
      return !(l == r);
   }
}

/// <summary>
/// Two-element array: the int through xde_int, then the string through xde_string.
/// </summary>
public class xde_pair_int_string: almedor.serialization.msgpack.ISerializer<pair_int_string>
{

public static int size(ref pair_int_string _value)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
   d +=  xde_int .size (ref _value .first);
   d +=  xde_string .size (ref _value .second);
   return d;
}


public static int  serialize(byte[] dest,  pair_int_string value, int offset)
{
   int d = 0;
   d += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset + d);
   d +=  xde_int .serialize (dest, value .first, offset + d);
   d +=  xde_string .serialize (dest, value .second, offset + d);
   return d;
}

/// <summary>
/// Steps past the header, then decodes the int and the string in order into the existing object.
/// </summary>
public static int deserialize(byte[] src, ref pair_int_string _value, int offset)
{
   int d = 0;
   int header = 0;
   d += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset + d, ref header);
   d +=  xde_int .deserialize (src, ref _value .first, offset + d);
      d +=  xde_string .deserialize (src, ref _value .second, offset + d);
   return d;
}

public void Write(System.IO.Stream dest, pair_int_string value)
{
   almedor.serialization.msgpack.xsm_headers.WriteArrayHeader(2, dest);
   almedor.serialization.msgpack.Registry.Write<int>(dest, value.first);
   almedor.serialization.msgpack.Registry.Write<string>(dest, value.second);
}

public void Read(System.IO.Stream src, ref pair_int_string value)
{
   almedor.serialization.msgpack.xsm_headers.ReadArrayHeader(src);
   almedor.serialization.msgpack.Registry.Read<int>(src, ref value.first);
   almedor.serialization.msgpack.Registry.Read<string>(src, ref value.second);
}


/// <summary>
/// Depends on both serializers. The string side makes the pair variable whenever
/// xde_string.fixedSize is false.
/// </summary>
public static bool fixedSize
{
get {
   if (! xde_int .fixedSize)
   {
      return false;
   }
   if (! xde_string .fixedSize)
   {
      return false;
   }
      return true;
}
}

public pair_int_string DefaultValue()
{
   return default_value();
}

public static  pair_int_string default_value()
{
   return new  pair_int_string { first = xde_int .default_value (), second = xde_string .default_value (), };

}

public static  pair_int_string random_value()
{
   return new  pair_int_string { first = xde_int .random_value (), second = xde_string .random_value (), };

}

}


/// <summary>
/// Pairs a long held in first with an int in second, compared field by field.
/// </summary>
public class pair_ref_int
{
  public long first;
  public int second;

   public override bool Equals(object d)
   {
      return ( d is pair_ref_int) && first .Equals(((pair_ref_int)d).first) && second.Equals(((pair_ref_int)d).second);
   }

   public override int GetHashCode()
   {
      // Combines long.GetHashCode, which folds the upper 32 bits into the lower, with the int's
      // value. For example, first = 5 and second = 5 give 5 XOR 5 = 0.
      return 0^first .GetHashCode()^second .GetHashCode()^0;
   }

   public static bool operator ==(pair_ref_int l, pair_ref_int r)
   {
      if ((object)l == null)
      {
         return (object)r == null;
      }
      if ((object)r == null)
      {
         return false;
      }
      // Plain long and int comparison after the same null handling as the other pairs.
      return  true&&   (l .first== r .first) &&   (l .second== r .second) &&true;
   }

   public static bool operator !=(pair_ref_int l, pair_ref_int r)
   {
      return !(l == r);
   }
}


}
